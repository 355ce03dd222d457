/*
 * Checks the hash export settings screen: Attr reads an element attribute, and saved settings are
 * read with mdb.GetParam(item, name), which gives "" for one never saved. Most tests run as item
 * 1, change fields, press btUpdate and reopen the same database with CScreen.Again to see the
 * values come back. BranchScreen starts the screen as item 2 and sets in advance the answer to the
 * question a branch clerk gets at start. This shows that OK saves under item 2, No saves under
 * item 1, and Cancel ends the screen.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EZCommon;
using EZMisc;
using Xunit;

namespace GarveZo.Tests
{
    public class HashExport_SettingsTests
    {
        static string Attr(CScreen s, string sId, string sAttr)
        {
            return s.Doc.GetElementById(sId).GetAttribute(sAttr);
        }

        /// <summary>The screen as the branch's clerk (item 2, invoicing under the head office) starts it.</summary>
        static CScreen BranchScreen(DialogResult eAnswer)
        {
            CScreen s = new CScreen();
            // Replaces the default token with one for item 2 and clerk 1, keeping the Html folder
            // beside the test binaries and the same data folder, then builds the form through
            // Program.Screen by the screen's name.
            s.Token = new CInfoToken(s.mdb, 2, 1, eLang_t.Hebrew, AppMode.Local,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Html"), s.Token.sDataDir);
            s.form = Program.Screen(new[] { "HashExport_Settings" }, s.Token, s.mdb);
            // The answer is set before Show because the question comes while the screen starts.
            CScreen.Answer(eAnswer);
            return s.Show();
        }

        [Fact]
        public void SavedFolderAndBoxesShowOnNextStart()
        {
            string sDb;
            using (CScreen s = new CScreen("HashExport_Settings").Show())
            {
                sDb = s.sDbFile;
                // With nothing saved, the export folder defaults to a "Hash" folder next to the
                // database file, and bReverseHeb starts ticked.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(sDb), "Hash"), Attr(s, "tbsHashExportDir", "value"));
                Assert.Equal("True", Attr(s, "bReverseHeb", "checked"));
                s.Doc.GetElementById("tbsHashExportDir").SetAttribute("value", Path.Combine(Path.GetDirectoryName(sDb), "HashOut"));
                // Each Click toggles its box, so bArdani ends ticked and bReverseHeb unticked;
                // nothing is written until btUpdate.
                s.Click("bArdani");
                s.Click("bReverseHeb");
                s.Click("btUpdate");
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
                Assert.Equal("True", s.mdb.GetParam(1, "bArdani"));
            }
            using (CScreen s = CScreen.Again(sDb, "HashExport_Settings").Show())
            {
                Assert.Equal(Path.Combine(Path.GetDirectoryName(sDb), "HashOut"), Attr(s, "tbsHashExportDir", "value"));
                Assert.Equal("True", Attr(s, "bArdani", "checked"));
                Assert.Equal("False", Attr(s, "bReverseHeb", "checked"));
            }
        }

        [Fact]
        public void BranchClerkChoosesTheLevel()
        {
            using (CScreen s = BranchScreen(DialogResult.OK))
            {
                // For the branch clerk, the general parameters block and chain-only row 2 are
                // hidden.
                Assert.Equal("display:none", s.Doc.GetElementById("divParams").Style);
                Assert.Equal("display:none", s.Doc.GetElementById("ChainOnly;2").Style);
                s.Doc.GetElementById("tbsAcc;0").SetAttribute("value", "4001");
                s.Click("btUpdate");
                Assert.Equal("4001", s.mdb.GetParam(2, "HashAcc_0"));
                Assert.Equal("", s.mdb.GetParam(1, "HashAcc_0"));
            }
            using (CScreen s = BranchScreen(DialogResult.No))
            {
                s.Doc.GetElementById("tbsAcc;0").SetAttribute("value", "4002");
                s.Click("btUpdate");
                // Answering No stores the same field under item 1 instead.
                Assert.Equal("4002", s.mdb.GetParam(1, "HashAcc_0"));
            }
            using (CScreen s = BranchScreen(DialogResult.Cancel))
                Assert.True(s.form.IsDisposed || !s.form.Visible);
        }

        [Fact]
        public void BrowseSetsTheExportFolder()
        {
            using (CScreen s = new CScreen("HashExport_Settings").Show())
            {
                // Typed: the screen's own folder; chosen in the dialog's tree: the home folder.
                s.Doc.GetElementById("tbsHashExportDir").SetAttribute("value", Path.GetDirectoryName(s.sDbFile));
                // Set up before the click that opens the folder dialog: the callback takes the
                // first form other than the screen, selects "Personal" under the tree's first node
                // and presses the dialog's accept button.
                CScreen.When<Form>(f => f != s.form, f =>
                {
                    TreeView tv = (TreeView)CScreen.FindControl(f, c => c is TreeView);
                    tv.SelectedNode = System.Linq.Enumerable.Single(System.Linq.Enumerable.Cast<TreeNode>(tv.Nodes[0].Nodes), n => n.Text == "Personal");
                    ((IButtonControl)f.AcceptButton).PerformClick();
                });
                s.Click("btSearchExportDir");
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Attr(s, "tbsHashExportDir", "value"));
            }
        }

        [Fact]
        public void BulkSizeDefaultsTo50OnlyWhenEmpty_SavedOnUpdate()
        {
            string sDb;
            using (CScreen s = new CScreen("HashExport_Settings").Show())
            {
                sDb = s.sDbFile;
                // Ticking fills an empty bulk size with 50. Unticking keeps the typed 20, and
                // ticking again with 120 typed keeps 120, so the default applies only to an empty
                // field.
                s.Click("bEachBulkInFile");
                Assert.Equal("50", Attr(s, "tbiBulkSize", "value"));
                s.Doc.GetElementById("tbiBulkSize").SetAttribute("value", "20");
                s.Click("bEachBulkInFile");
                Assert.Equal("20", Attr(s, "tbiBulkSize", "value"));
                s.Doc.GetElementById("tbiBulkSize").SetAttribute("value", "120");
                s.Click("bEachBulkInFile");
                Assert.Equal("True", Attr(s, "bEachBulkInFile", "checked"));
                s.Click("btUpdate");
            }
            using (CScreen s = CScreen.Again(sDb, "HashExport_Settings").Show())
            {
                Assert.Equal("True", Attr(s, "bEachBulkInFile", "checked"));
                Assert.Equal("120", Attr(s, "tbiBulkSize", "value"));
            }
        }

        [Fact]
        public void AccountPerClientLocksTheSharedAccounts()
        {
            string sDb;
            using (CScreen s = new CScreen("HashExport_Settings").Show())
            {
                sDb = s.sDbFile;
                // The extra-client field starts disabled. rdAccForEveryClient disables the shared
                // account rows and the companies box, enables that field, and is saved as
                // bExportClientsList.
                Assert.Equal("True", Attr(s, "tbsHashExport_iClientId_Additional", "disabled"));
                s.Click("rdAccForEveryClient");
                Assert.Equal("True", Attr(s, "tbsAcc;0", "disabled"));
                Assert.Equal("True", Attr(s, "bOpenAccForCompanies", "disabled"));
                Assert.Equal("False", Attr(s, "tbsHashExport_iClientId_Additional", "disabled"));
                s.Click("btUpdate");
                Assert.Equal("True", s.mdb.GetParam(1, "bExportClientsList"));
            }
            using (CScreen s = CScreen.Again(sDb, "HashExport_Settings").Show())
            {
                Assert.Equal("True", Attr(s, "rdAccForEveryClient", "checked"));
                Assert.Equal("True", Attr(s, "tbsAcc;1", "disabled"));
                // Going back to rdOneAcc re-enables the account rows and disables the extra-client
                // field again.
                s.Click("rdOneAcc");
                Assert.Equal("False", Attr(s, "tbsAcc;1", "disabled"));
                Assert.Equal("True", Attr(s, "tbsHashExport_iClientId_Additional", "disabled"));
            }
        }

        [Fact]
        public void CancelSavesNothing()
        {
            using (CScreen s = new CScreen("HashExport_Settings").Show())
            {
                s.Click("bArdani");
                s.Click("btCancel");
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
                Assert.Equal("", s.mdb.GetParam(1, "bArdani"));
            }
        }
    }
}
