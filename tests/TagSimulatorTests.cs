/*
 * NUnit tests that drive the TagSimulatorMain form and the core classes against a SQLite file.
 * SetUp replaces Test.db with Fresh.db before each test, so no test sees another test's changes.
 * Query reads and writes the database over its own connection, independent of App. WaitFor polls
 * while pumping messages, so the form can react during a wait of up to five seconds. Edit answers
 * the modal TagValueForm, which is opened by the private PopEdit method and reached through
 * reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Mono.Data.Sqlite;
using NUnit.Framework;
using ETS.Core;
using ETS.Core.Db;
using ETS.Core.Strings;
using ETS.Core.Xml;

namespace TagSimulator.Tests
{
	[TestFixture]
	public class TagSimulatorTests
	{
		[SetUp]
		public void CopyDatabase()
		{
			// Overwrite is true so that the Test.db left by an earlier test is replaced.
			File.Copy( "Fresh.db", "Test.db", true );
		}

		private static string Query( string sql )
		{
			using( SqliteConnection connection = new SqliteConnection( "Data Source=Test.db" ) )
			{
				connection.Open();
				// Convert.ToString gives "" for a missing row or a NULL column, which is what the
				// empty expectation for Line2.Count relies on.
				return Convert.ToString( new SqliteCommand( sql, connection ).ExecuteScalar() );
			}
		}

		private static string WaitFor( string expected, Func<string> read )
		{
			DateTime end = DateTime.Now.AddSeconds( 5 );
			// Returns the last read value even on timeout, so a failing assert reports the actual
			// text.
			while( read() != expected && DateTime.Now < end )
			{
				Application.DoEvents();
				Thread.Sleep( 20 );
			}
			return read();
		}

		private static TagSimulatorMain Start()
		{
			TagSimulatorMain main = new TagSimulatorMain();
			main.Show();
			Application.DoEvents();
			return main;
		}

		private static string Row( TagSimulatorMain main, int index )
		{
			return main.listMain.Items[index].Text + "|" + main.listMain.Items[index].SubItems[1].Text;
		}

		[Test]
		public void StartListsGroupsAndTagsWithTheirValues()
		{
			TagSimulatorMain main = Start();
			Assert.AreEqual( "TrakSYS Tag Simulator [ TrakSYS on Test.db ]", main.Text );
			string[] rows = { "Line 1|", "    Line1.Count|0", "    Line1.Speed|12.5", "    Line1.Running|True", "    Line1.Product|Widget", "Shift|", "    Shift.Target|500" };
			Assert.AreEqual( rows.Length, main.listMain.Items.Count );
			for( int i = 0; i < rows.Length; i++ )
			{
				Assert.AreEqual( rows[i], Row( main, i ) );
			}
			main.Close();
		}

		[Test]
		public void EachTickMarksQualityAndShowsLiveValues()
		{
			// Inserted before the form starts. The test expects this tag to be marked 0|BAD, while
			// existing tags get 192|GOOD.
			Query( "INSERT INTO tTag ( Name, AccessNameID, [Type], DataType, Value ) VALUES ( 'Line1.Spare', 1, 1, 0, '3' )" );
			TagSimulatorMain main = Start();
			Assert.AreEqual( "192|GOOD", Query( "SELECT Quality || '|' || QualityDescription FROM tTag WHERE Name = 'Line1.Speed'" ) );
			Assert.AreEqual( "192|GOOD", Query( "SELECT Quality || '|' || QualityDescription FROM tTag WHERE Name = 'Shift.Target'" ) );
			Assert.AreEqual( "0|BAD", Query( "SELECT Quality || '|' || QualityDescription FROM tTag WHERE Name = 'Line1.Spare'" ) );
			Assert.AreEqual( "", Query( "SELECT Quality FROM tTag WHERE Name = 'Line2.Count'" ) );
			Query( "UPDATE tTag SET Value = 'Gadget' WHERE Name = 'Line1.Product'" );
			Assert.AreEqual( "    Line1.Product|Gadget", WaitFor( "    Line1.Product|Gadget", delegate { return Row( main, 4 ); } ) );
			main.Close();
		}

		[Test]
		public void CounterStepsResetsAndNeedsAnIntegerTag()
		{
			TagSimulatorMain main = Start();
			Query( "UPDATE tTag SET Value = '101' WHERE Name = 'Line1.Count'" );
			string sql = "SELECT Value FROM tTag WHERE Name = 'Line1.Count'";
			// After Count is set to 101, the value is expected to return to "0" first and then
			// reach "5".
			Assert.AreEqual( "0", WaitFor( "0", delegate { return Query( sql ); } ) );
			Assert.AreEqual( "5", WaitFor( "5", delegate { return Query( sql ); } ) );
			// Switching the tag to DataType 1 (Decimal) must turn its row into the integer error
			// text.
			Query( "UPDATE tTag SET DataType = 1 WHERE Name = 'Line1.Count'" );
			string error = "    Line1.Count|ERROR (TAG MUST BE INTEGER)";
			Assert.AreEqual( error, WaitFor( error, delegate { return Row( main, 1 ); } ) );
			main.Close();
		}

		private static string Edit( TagSimulatorMain main, int index, string value, bool ok )
		{
			string shown = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			// Fires while PopEdit blocks inside the modal dialog. The first TagValueForm records
			// its name and value, gets the new text, and its OK or Cancel button is clicked
			// through BeginInvoke, after this handler returns. Any other visible non-main form, or
			// any later dialog, is closed.
			timer.Tick += delegate
			{
				Form top = null;
				foreach( Form open in Application.OpenForms )
				{
					if( open.Visible && !( open is TagSimulatorMain ) )
					{
						top = open;
					}
				}
				TagValueForm form = top as TagValueForm;
				if( form != null && shown == null )
				{
					shown = form.Controls["labelTagName"].Text + "|" + form.textTagValue.Text;
					form.textTagValue.Text = value;
					form.BeginInvoke( new MethodInvoker( ( ok ? form.AcceptButton : form.CancelButton ).PerformClick ) );
				}
				else if( top != null )
				{
					top.Close();
				}
			};
			timer.Start();
			main.listMain.Items[index].Selected = true;
			// Invoke returns only after the dialog closes and PopEdit finishes, so the timer must
			// keep running until then.
			typeof( TagSimulatorMain ).GetMethod( "PopEdit", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( main, null );
			timer.Dispose();
			// Deselects the row so that the next Edit call acts on its own row only.
			main.listMain.Items[index].Selected = false;
			return shown;
		}

		[Test]
		public void EditWritesTheValueOnOkOnly()
		{
			TagSimulatorMain main = Start();
			Assert.AreEqual( "Line1.Speed|12.5", Edit( main, 2, "33.25", true ) );
			Assert.AreEqual( "33.25", Query( "SELECT Value FROM tTag WHERE Name = 'Line1.Speed'" ) );
			Assert.AreEqual( "Line1.Product|Widget", Edit( main, 4, "Gadget", false ) );
			Assert.AreEqual( "Widget", Query( "SELECT Value FROM tTag WHERE Name = 'Line1.Product'" ) );
			main.Close();
		}

		[Test]
		public void ClosingSavesWindowAndColumnsForTheNextStart()
		{
			TagSimulatorMain main = Start();
			main.Bounds = new System.Drawing.Rectangle( 40, 30, 500, 400 );
			main.listMain.Columns[0].Width = 210;
			main.listMain.Columns[1].Width = 90;
			// Closing and starting a new form checks that bounds and column widths come back from
			// the saved settings.
			main.Close();
			main = Start();
			Assert.AreEqual( new System.Drawing.Rectangle( 40, 30, 500, 400 ), main.Bounds );
			Assert.AreEqual( 210, main.listMain.Columns[0].Width );
			Assert.AreEqual( 90, main.listMain.Columns[1].Width );
			main.Close();
		}

		[Test]
		public void VariantValidatesByTypeAndReadsIntegers()
		{
			Assert.IsTrue( Variant.ValidateInteger( "-12" ) );
			Assert.IsFalse( Variant.ValidateInteger( "1.5" ) );
			Assert.IsTrue( Variant.ValidateDouble( "1.5" ) );
			Assert.IsFalse( Variant.ValidateDouble( "1,5x" ) );
			Assert.IsTrue( Variant.ValidateBoolean( "False" ) );
			Assert.IsFalse( Variant.ValidateBoolean( "yes" ) );
			Assert.IsTrue( Variant.ValidateString( "" ) );
			Variant variant = new Variant();
			variant.SetVariantString( "42", ETS.Core.Enums.DataType.Integer );
			Assert.AreEqual( 42, variant.GetInteger() );
			variant.SetVariantString( "abc", ETS.Core.Enums.DataType.Integer );
			Assert.AreEqual( 0, variant.GetInteger() );
		}

		[Test]
		public void AttributeXmlFallsBackToTheDefault()
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml( "<tag name='A' incrementStep='x' incrementSeconds='3' />" );
			Assert.AreEqual( "A", AttributeXml.GetString( document.DocumentElement, "name", "" ) );
			Assert.AreEqual( "-", AttributeXml.GetString( document.DocumentElement, "other", "-" ) );
			Assert.AreEqual( 3, AttributeXml.GetInteger( document.DocumentElement, "incrementSeconds", -1 ) );
			// A non-integer attribute falls back to the default, exactly like the missing one on
			// the next line.
			Assert.AreEqual( -1, AttributeXml.GetInteger( document.DocumentElement, "incrementStep", -1 ) );
			Assert.AreEqual( -1, AttributeXml.GetInteger( document.DocumentElement, "incrementReset", -1 ) );
		}

		[Test]
		public void DbBagWritesAllOrNone()
		{
			// DbBag opens connections through App.ConnectionString, so App.Load must run first.
			App.Load( "Tag Simulator" );
			DbBag bag = new DbBag();
			bag.Add( "UPDATE tTag SET Value = '{0}' WHERE Name = 'Line1.Speed'", 1 );
			bag.Add( "UPDATE tNoSuchTable SET Value = 2" );
			// The second statement fails on a table that does not exist, so the first update is
			// rolled back and Line1.Speed keeps 12.5.
			Assert.That( delegate { bag.ExecuteTransactional(); }, Throws.Exception );
			Assert.AreEqual( "12.5", Query( "SELECT Value FROM tTag WHERE Name = 'Line1.Speed'" ) );
		}
	}
}
