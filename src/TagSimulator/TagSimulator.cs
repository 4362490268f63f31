/*
 * A Windows Forms tool that loads tag definitions from TagSimulator.xml, lists them, and once a
 * second rewrites tag quality in the tTag table, shows each tag's current value and advances
 * counter tags. TagSimulatorMain_Load fills accessNames and the tags table and records each tag's
 * list row; timerMain_Tick then uses all three on every pass. TagItem holds a tag's counter
 * settings and the last value read. TagValueForm writes a typed-in value for a non-counter tag
 * straight to tTag after checking it against the tag's data type. Window layout and column widths
 * are restored on load and saved on closing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using ETS.Core;
using ETS.Core.AutoDataObjects;
using ETS.Core.Xml;
using ETS.Core.Db;
using ETS.Core.DataObjects;
using ETS.Core.DataObjects.Collections;
using ETS.Core.Settings;
 
namespace TagSimulator
{
	public class TagSimulatorMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer timerMain;
		public System.Windows.Forms.ListView listMain;
		private System.Windows.Forms.ColumnHeader TagName;
		private System.Windows.Forms.ColumnHeader Value;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Access names in XML order; each one drives one database pass in timerMain_Tick.
		/// </summary>
		private ArrayList accessNames = new ArrayList();
		/// <summary>
		/// Keys compare case-insensitively, so the upper-cased names from the database and the
		/// trimmed list text in PopEdit both find the entries added from the XML.
		/// </summary>
		private Hashtable tags = new Hashtable( StringComparer.OrdinalIgnoreCase );

		public TagSimulatorMain()
		{
			InitializeComponent();

			App.Load( "Tag Simulator" );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
	
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TagSimulatorMain));
			this.listMain = new System.Windows.Forms.ListView();
			this.TagName = new System.Windows.Forms.ColumnHeader();
			this.Value = new System.Windows.Forms.ColumnHeader();
			this.timerMain = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// listMain
			// 
			this.listMain.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.listMain.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.TagName,
																					   this.Value});
			this.listMain.FullRowSelect = true;
			this.listMain.GridLines = true;
			this.listMain.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.listMain.Location = new System.Drawing.Point(8, 8);
			this.listMain.Name = "listMain";
			this.listMain.Size = new System.Drawing.Size(672, 456);
			this.listMain.TabIndex = 0;
			this.listMain.View = System.Windows.Forms.View.Details;
			this.listMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listMain_KeyDown);
			this.listMain.DoubleClick += new System.EventHandler(this.listMain_DoubleClick);
			// 
			// TagName
			// 
			this.TagName.Text = "Tag Name";
			this.TagName.Width = 464;
			// 
			// Value
			// 
			this.Value.Text = "Value";
			this.Value.Width = 175;
			// 
			// timerMain
			// 
			this.timerMain.Tick += new System.EventHandler(this.timerMain_Tick);
			// 
			// TagSimulatorMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(688, 470);
			this.Controls.Add(this.listMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "TagSimulatorMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "TrakSYS Tag Simulator";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TagSimulatorMain_Closing);
			this.Load += new System.EventHandler(this.TagSimulatorMain_Load);
			this.ResumeLayout(false);
		}
		#endregion

		[STAThread]
		static void Main() 
		{
			Application.Run( new TagSimulatorMain() );
		}
		private void TagSimulatorMain_Load(object sender, System.EventArgs e)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( "TagSimulator.xml" );

			this.Text = string.Format("TrakSYS Tag Simulator [ {0} on {1} ]", App.ConnectionString.DatabaseName, App.ConnectionString.DatabaseServer );

			App.ApplicationSettings.Load();
			FormSettings formSettings = App.ApplicationSettings.GetFormSettings( this );
			formSettings.SettingsToForm( this );
			// 300 and 100 are used when no width has been saved yet.
			listMain.Columns[0].Width = formSettings.GetCustomSettingInteger( "TagNameWidth", 300 );
			listMain.Columns[1].Width = formSettings.GetCustomSettingInteger( "TagValueWidth", 100 );

			accessNames.Clear();
			foreach( XmlNode node in xmlDoc.SelectNodes("/tagSimulator/accessName") )
			{
				accessNames.Add( AttributeXml.GetString( (XmlElement)node, "name", "" ) );
			}
			// Each tagGroup becomes a header row with an empty value cell; its tags follow as rows
			// indented by four spaces.
			foreach( XmlNode node in xmlDoc.SelectNodes("/tagSimulator/accessName/tagGroup") )
			{
				ListViewItem item = listMain.Items.Add( AttributeXml.GetString( (XmlElement)node, "name", "" ) );
				item.SubItems.Add( "" );
				foreach( XmlNode tagNode in node.SelectNodes("tag") )
				{
					TagItem tagItem = new TagItem( tagNode );
					// Hashtable.Add throws on a repeated key, so tag names must be unique,
					// ignoring case, across all groups and access names.
					tags.Add( tagItem.Name, tagItem );

					item = listMain.Items.Add( "    " + tagItem.Name );
					item.SubItems.Add( "" );
					// This index stays correct only because rows are appended here and never
					// removed or reordered.
					tagItem.ListViewIndex = item.Index;
				}

			}

			listMain.SelectedItems.Clear();

			timerMain.Interval = 1000;
			timerMain.Start();

			// Runs the first pass at once rather than waiting one interval for values to appear.
			timerMain_Tick( timerMain, null );

		}
		private void TagSimulatorMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			FormSettings formSettings = App.ApplicationSettings.GetFormSettings( this );
			formSettings.FormToSettings( this );
			formSettings.SetCustomSetting( "TagNameWidth", this.listMain.Columns[0].Width );
			formSettings.SetCustomSetting( "TagValueWidth", this.listMain.Columns[1].Width );
			App.ApplicationSettings.Save();
		}
		/// <summary>
		/// For each access name, one transaction marks that access name's tags BAD (quality 0) and
		/// then every configured tag GOOD (192), so a tTag row under that access name but absent
		/// from the XML stays BAD. It then reads that access name's tags plus any of Type 4 and
		/// updates the matching list rows and counters.
		/// </summary>
		private void timerMain_Tick(object sender, System.EventArgs e)
		{
			foreach( string accessName in accessNames )
			{
				DbBag db = new DbBag();

				// ISNULL turns an unknown access name into -1 for the comparison; single quotes
				// are doubled to fit the SQL literal.
				db.Add( "UPDATE tTag SET Quality = 0, QualityDescription = 'BAD', UpdateDateTime = '{0}' WHERE AccessNameID = ISNULL((SELECT ID FROM tAccessName WHERE Name = '{1}'),-1)", DateTime.Now.ToString(), accessName.Replace( "'", "''" ) );
				foreach( TagItem tagItem in tags.Values )
				{
					db.Add( "UPDATE tTag SET Quality = 192, QualityDescription = 'GOOD', UpdateDateTime = '{0}' WHERE Name = '{1}'", DateTime.Now.ToString(), tagItem.Name.Replace( "'", "''" ) );
				}
				db.ExecuteTransactional();

				DataTags dataTags = new DataTags( "SELECT {0} FROM tTag WHERE (AccessNameID = ISNULL((SELECT ID FROM tAccessName WHERE Name = '{1}'),-1)) OR [Type] = 4", AutoTag.GetSelectList( "tTag" ), accessName.Replace( "'", "''" ) );
				foreach( DataTag dataTag in dataTags )
				{
					// ToUpper still matches because of the case-insensitive comparer; rows not in
					// the XML give null and are skipped.
					TagItem tagItem = (TagItem)tags[ dataTag.Name.ToUpper() ];
					if( tagItem != null )
					{
						listMain.Items[tagItem.ListViewIndex].SubItems[1].Text = dataTag.Value.GetString();
						tagItem.Value = dataTag.Value.GetString();
						tagItem.DataType = dataTag.DataType;
						if( tagItem.IsCounter )
						{
							if( tagItem.DataType == ETS.Core.Enums.DataType.Integer )
							{
								// With incrementSeconds 5 and a 1000 ms timer, a counter advances
								// on about every fifth tick.
								if( DateTime.Now.Ticks > tagItem.NextIncrementDateTime.Ticks )
								{
									int newValue = 0;
									// The value is set again from its own variant string with the
									// tag's DataType before GetInteger reads it.
									dataTag.Value.SetVariantString( dataTag.Value.GetVariantString(), dataTag.DataType );
									// Example with step 10 and reset 100: 95 becomes 105, then 105
									// is over 100 and becomes 0, so a value may pass the reset by
									// up to one step before wrapping.
									if( dataTag.Value.GetInteger() > tagItem.IncrementReset )
									{
										newValue = 0;
									}
									else
									{
										newValue = dataTag.Value.GetInteger() + tagItem.IncrementStep;
									}
									Database.Execute( "UPDATE tTag SET Value = {0} WHERE Name = '{1}'", newValue, dataTag.Name.Replace( "'", "''" ) );
									// The list cell was filled from the value before the
									// increment, so the new number shows on the next tick.
									tagItem.Value = newValue.ToString();

									tagItem.NextIncrementDateTime = DateTime.Now.AddSeconds( tagItem.IncrementSeconds );
								}
							}
							else
							{
								// A non-integer counter never advances; this text replaces its
								// value on every tick.
								listMain.Items[tagItem.ListViewIndex].SubItems[1].Text = "ERROR (TAG MUST BE INTEGER)";
							}
						}
					}
				}
			}
		}

		private void listMain_DoubleClick(object sender, System.EventArgs e)
		{
			PopEdit();
		}
	
		private void listMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if( e.KeyCode == Keys.Return )
			{
				PopEdit(); 
			}
		}
		private void PopEdit()
		{
			if( listMain.SelectedIndices.Count == 1 )
			{
				ListViewItem item = listMain.SelectedItems[0];
				// Trim removes the four-space indent; header rows and unknown names give null and
				// nothing opens.
				TagItem tagItem = (TagItem)tags[ item.SubItems[0].Text.Trim() ];
				if( tagItem != null )
				{
					if( tagItem.IsCounter )
					{
						System.Windows.Forms.MessageBox.Show("The selected Tag is a counter and cannot be edited manually!","Counter Tag", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk );
					}
					else
					{
						TagValueForm tagValueForm = new TagValueForm( tagItem );
						// The dialog writes only to the database; the list shows the new value
						// after the next tick reads it back.
						tagValueForm.ShowDialog();
					}
				}
			}
		}
	
	}

	/// <summary>
	/// Settings and last-read state for one XML tag; counter fields use -1 for "not set".
	/// </summary>
	public class TagItem
	{
		/// <summary>
		/// True only when all three increment attributes are present and not -1.
		/// </summary>
		public bool IsCounter{ get{ return ( ( IncrementSeconds != -1 ) && ( IncrementStep != -1 ) && ( IncrementReset != -1 ) ); } }
		public string Name = "";
		public int IncrementSeconds = -1;
		public int IncrementStep = -1;
		public int IncrementReset = -1;
		/// <summary>
		/// Row of this tag in listMain; -1 until the main form's load assigns it.
		/// </summary>
		public int ListViewIndex = -1;

		/// <summary>
		/// Filled from the database on each tick; until then TagValueForm validates against its
		/// default value.
		/// </summary>
		public ETS.Core.Enums.DataType DataType;
		public string Value = "0";
		public DateTime NextIncrementDateTime = DateTime.Now;

		public TagItem( XmlNode tagNode )
		{
			this.Name = AttributeXml.GetString( (XmlElement)tagNode, "name", "" );
			this.IncrementSeconds = AttributeXml.GetInteger( (XmlElement)tagNode, "incrementSeconds", -1 );
			this.IncrementStep = AttributeXml.GetInteger( (XmlElement)tagNode, "incrementStep", -1 );
			this.IncrementReset = AttributeXml.GetInteger( (XmlElement)tagNode, "incrementReset", -1 );

			// With no positive interval, NextIncrementDateTime stays at construction time, so a
			// counter can advance on its first tick.
			if( this.IncrementSeconds > 0 )
			{
				this.NextIncrementDateTime = DateTime.Now.AddSeconds( IncrementSeconds );
			}
		}
	}



	/// <summary>
	/// Modal editor for one tag's value; the tag must be set before Load runs, which reads its Name
	/// and Value.
	/// </summary>
	public class TagValueForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox textTagValue;
		private System.Windows.Forms.Label labelTagName;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.ComponentModel.Container components = null;
		private TagItem tagItem = null;

		public TagValueForm(TagItem _tagItem)
		{
			tagItem = _tagItem;
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textTagValue = new System.Windows.Forms.TextBox();
			this.labelTagName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.Location = new System.Drawing.Point(114, 50);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(120, 32);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(242, 50);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(120, 32);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// textTagValue
			// 
			this.textTagValue.AcceptsTab = true;
			this.textTagValue.AutoSize = false;
			this.textTagValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textTagValue.Location = new System.Drawing.Point(272, 16);
			this.textTagValue.Name = "textTagValue";
			this.textTagValue.Size = new System.Drawing.Size(88, 24);
			this.textTagValue.TabIndex = 1;
			this.textTagValue.Text = "";
			this.textTagValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// labelTagName
			// 
			this.labelTagName.Location = new System.Drawing.Point(16, 16);
			this.labelTagName.Name = "labelTagName";
			this.labelTagName.Size = new System.Drawing.Size(240, 24);
			this.labelTagName.TabIndex = 0;
			// 
			// TagValueForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(370, 88);
			this.Controls.Add(this.labelTagName);
			this.Controls.Add(this.textTagValue);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TagValueForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Edit Tag Value";
			this.Load += new System.EventHandler(this.TagValueForm_Load);
			this.ResumeLayout(false);

		}

		private void TagValueForm_Load(object sender, System.EventArgs e)
		{
			this.textTagValue.Text = tagItem.Value;
			this.labelTagName.Text = tagItem.Name;

		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			string value = this.textTagValue.Text;

			bool valid = true;

			// Data types not listed leave valid true, so the value is written without a check.
			switch( tagItem.DataType )
			{
				case ETS.Core.Enums.DataType.Integer:
					valid = ETS.Core.Strings.Variant.ValidateInteger( value );
					break;
				case ETS.Core.Enums.DataType.Decimal:
					valid = ETS.Core.Strings.Variant.ValidateDouble( value );
					break;
				case ETS.Core.Enums.DataType.Boolean:
					valid = ETS.Core.Strings.Variant.ValidateBoolean( value );
					break;
				case ETS.Core.Enums.DataType.String:
					valid = ETS.Core.Strings.Variant.ValidateString( value );
					break;
			}
			if( !valid )
			{
				System.Windows.Forms.MessageBox.Show( string.Format("The value specified is not a valid {0}!", tagItem.DataType.ToString() ),"Validation", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation );
			}
			if( valid )
			{
				// The value is stored as a quoted string whatever the type; the form closes only
				// after a valid write, so an invalid entry can be corrected in place.
				Database.Execute("UPDATE tTag SET Value = '{0}', UpdateDateTime = '{1}' WHERE Name = '{2}'", value.Replace( "'", "''" ), DateTime.Now.ToString(), tagItem.Name.Replace( "'", "''" ) );
				this.Close();
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}

}
