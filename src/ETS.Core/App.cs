/*
 * Loads the database connection details and the per-user window settings for the application.
 * App.Load takes the last connection string in the configuration and parses its catalog and server
 * names. It resolves a provider factory from that entry's provider name. It also builds an
 * ApplicationSettings that points at an XML file in the user's application data folder. App.Load
 * only constructs that object, so ApplicationSettings.Load must run before GetFormSettings, which
 * reads the document's root element. FormSettings wraps one form element and keeps the form's
 * bounds as integer attributes, reading them back through AttributeXml with per-value defaults.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ETS.Core.Settings;
using ETS.Core.Xml;

namespace ETS.Core
{
	public class ConnectionString
	{
		public string Text;
		public string DatabaseName;
		public string DatabaseServer;
		public DbProviderFactory Factory;

		public ConnectionString( ConnectionStringSettings settings )
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			// Text keeps the raw string as configured; the builder only parses it so that
			// individual keys can be looked up.
			builder.ConnectionString = this.Text = settings.ConnectionString;
			object name, server;
			// A missing key leaves the out value null, and Convert.ToString turns null into "", so
			// DatabaseName and DatabaseServer end up empty rather than null.
			builder.TryGetValue( "Initial Catalog", out name );
			builder.TryGetValue( "Data Source", out server );
			this.DatabaseName = Convert.ToString( name );
			this.DatabaseServer = Convert.ToString( server );
			this.Factory = DbProviderFactories.GetFactory( settings.ProviderName );
		}
	}

	public class App
	{
		public static ConnectionString ConnectionString;
		public static ApplicationSettings ApplicationSettings;

		public static void Load( string applicationName )
		{
			ConnectionStringSettingsCollection all = ConfigurationManager.ConnectionStrings;
			// Only the last entry of the collection is used, whatever its name; an empty
			// collection gives an index of -1 here.
			App.ConnectionString = new ConnectionString( all[ all.Count - 1 ] );
			App.ApplicationSettings = new ApplicationSettings( applicationName );
		}
	}
}

namespace ETS.Core.Settings
{
	public class ApplicationSettings
	{
		private string path;
		private XmlDocument document = new XmlDocument();

		public ApplicationSettings( string applicationName )
		{
			// For example, "Tag Simulator" resolves to "Tag Simulator.xml" directly inside the
			// roaming application data folder.
			this.path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), applicationName + ".xml" );
		}

		public void Load()
		{
			if( File.Exists( this.path ) )
			{
				this.document.Load( this.path );
			}
			else
			{
				// With no file yet, an empty root element is created, so GetFormSettings can
				// append to it and Save writes a valid file.
				this.document.LoadXml( "<settings/>" );
			}
		}

		public void Save()
		{
			// Creates the folder on a first run; when the folder already exists, this call changes
			// nothing.
			Directory.CreateDirectory( Path.GetDirectoryName( this.path ) );
			this.document.Save( this.path );
		}

		public FormSettings GetFormSettings( Form form )
		{
			// Looks the form up by its Name attribute. Forms that share a Name share one element,
			// and a missing element is appended so that later SetCustomSetting calls are kept on
			// the next Save.
			XmlElement element = (XmlElement)this.document.DocumentElement.SelectSingleNode( "form[@name='" + form.Name + "']" );
			if( element == null )
			{
				element = (XmlElement)this.document.DocumentElement.AppendChild( this.document.CreateElement( "form" ) );
				element.SetAttribute( "name", form.Name );
			}
			return new FormSettings( element );
		}
	}

	public class FormSettings
	{
		private XmlElement element;

		public FormSettings( XmlElement element )
		{
			this.element = element;
		}

		public void SettingsToForm( Form form )
		{
			// Each bound falls back to the form's current value, so a new, empty element leaves
			// the form where it already is.
			form.Bounds = new Rectangle( GetCustomSettingInteger( "Left", form.Left ), GetCustomSettingInteger( "Top", form.Top ), GetCustomSettingInteger( "Width", form.Width ), GetCustomSettingInteger( "Height", form.Height ) );
		}

		public void FormToSettings( Form form )
		{
			SetCustomSetting( "Left", form.Left );
			SetCustomSetting( "Top", form.Top );
			SetCustomSetting( "Width", form.Width );
			SetCustomSetting( "Height", form.Height );
		}

		public int GetCustomSettingInteger( string name, int defaultValue )
		{
			return AttributeXml.GetInteger( this.element, name, defaultValue );
		}

		public void SetCustomSetting( string name, int value )
		{
			this.element.SetAttribute( name, value.ToString() );
		}
	}
}

namespace ETS.Core.Xml
{
	public class AttributeXml
	{
		public static string GetString( XmlElement element, string name, string defaultValue )
		{
			return element.HasAttribute( name ) ? element.GetAttribute( name ) : defaultValue;
		}

		public static int GetInteger( XmlElement element, string name, int defaultValue )
		{
			int value;
			// A missing attribute yields "", which fails TryParse, so both missing and non-integer
			// text return the default; for example, incrementStep='x' gives the default, while '3'
			// gives 3.
			return int.TryParse( GetString( element, name, "" ), out value ) ? value : defaultValue;
		}
	}
}
