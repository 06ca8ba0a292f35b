/*
 * Tests the INI field helpers and the parsing done by Ngcr2sModel. It also drives the NGCR2 tab of
 * frmMain: loading a folder of model files into a tree, editing a band in the property grid,
 * saving it and loading again. Each test writes into its own new temporary folder made by
 * newFolder. The window test copies its input files from data/ngcr2, relative to the working
 * directory. Tree nodes carry the model objects in their Tag, which the assertions read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Swap_Configuration.Tests
{
    public class Ngcr2Tests
    {
        private static string newFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call names a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "ngcr2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static TreeNode child(TreeNode node, string text)
        {
            // Single throws unless exactly one child has that text.
            return node.Nodes.Cast<TreeNode>().Single(n => n.Text == text);
        }

        [Fact]
        public void IniFunctionsMatchWindowsRules()
        {
            string file = Path.Combine(newFolder(), "test.ini");
            // Reading from a file that doesn't exist yet must return the default.
            Assert.Equal("none", ReadIni.Read_INI_Field("Header", "Key", "none", file));

            Assert.True(ReadIni.Write_INI_Field("Header", "Key", "one", file));
            Assert.True(ReadIni.Write_INI_Field("Header", "Other", "two", file));
            Assert.True(ReadIni.Write_INI_Field("Second", "Key", "three", file));
            // Section and key names match case-insensitively, so "HEADER"/"KEY" overwrites
            // Header/Key instead of adding a new entry. The line count below confirms that only
            // one Key line holds "four".
            Assert.True(ReadIni.Write_INI_Field("HEADER", "KEY", "four", file));
            Assert.Equal("four", ReadIni.Read_INI_Field("header", "key", "none", file));
            Assert.Equal("two", ReadIni.Read_INI_Field("Header", "Other", "none", file));
            Assert.Equal("three", ReadIni.Read_INI_Field("Second", "Key", "none", file));
            Assert.Equal("none", ReadIni.Read_INI_Field("Header", "Missing", "none", file));
            Assert.Equal("none", ReadIni.Read_INI_Field("Missing", "Key", "none", file));
            Assert.Single(File.ReadAllLines(file), l => l.StartsWith("Key", StringComparison.OrdinalIgnoreCase) && l.Contains("four"));

            string longValue = new string('x', 200);
            ReadIni.Write_INI_Field("Header", "Long", longValue, file);
            // The section is passed with its brackets here, and a 200-character value must come
            // back cut to its first 127 characters.
            Assert.Equal(longValue.Substring(0, 127), ReadIni.LoadNGCRDataFromFile("[Header]", "Long", "", file));
        }

        [Fact]
        public void ModelReadsBracketedSectionsAndEmptyNumbers()
        {
            string file = Path.Combine(newFolder(), "Plain.NGCR2");
            // The file uses "\n" line endings and leaves DrivePowerLevel empty. The empty number
            // must read as 0, and [Ngcr2s_Band1] must give the only band, with MaxTilt 7.5.
            File.WriteAllText(file, "[Header]\nAntennaModel=PLAIN\nNumberOfBands=1\nDrivePowerLevel=\n[Ngcr2s_Band1]\nMaxTilt=7.5\n");
            Ngcr2sModel model = new Ngcr2sModel(file);
            Assert.Equal("PLAIN", model.Header.AntennaModel);
            Assert.Equal(0, model.Header.DrivePowerLevel);
            Assert.Equal(7.5f, model.Bands.Single().MaxTilt);
        }

        [Fact]
        public void WindowLoadsEditsSavesAndSplitsModels()
        {
            string folder = newFolder();
            foreach (string file in Directory.GetFiles("data/ngcr2"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            using (frmMain form = new frmMain())
            {
                form.Show();
                ((TabControl)form.Controls.Find("tabJobs", true)[0]).SelectedTab = (TabPage)form.Controls.Find("tabNgcr2", true)[0];
                TextBox txtFolder = (TextBox)form.Controls.Find("txtFolder", true)[0];
                Button load = (Button)form.Controls.Find("btnLoadFolder", true)[0];
                TreeView tree = (TreeView)form.Controls.Find("tvNgcr2", true)[0];
                PropertyGrid grid = (PropertyGrid)form.Controls.Find("pgPart", true)[0];

                // The folder is created after its path is typed but before Load is pressed.
                // Loading an empty folder must leave the tree empty.
                txtFolder.Text = Path.Combine(folder, "empty");
                Directory.CreateDirectory(txtFolder.Text);
                load.PerformClick();
                Assert.Empty(tree.Nodes);

                txtFolder.Text = folder;
                load.PerformClick();
                // Sorted, so the check doesn't depend on the order the files are loaded in.
                Assert.Equal(new[] { "ANT-A", "ANT-B" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));

                TreeNode cascaded = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "ANT-B");
                TreeNode first = child(cascaded, "Controller 1 PN-200");
                TreeNode second = child(cascaded, "Controller 2 PN-201");
                // Band nodes are picked out by the type of their Tag, so other child nodes, such
                // as OEM, are skipped.
                Assert.Equal(new[] { "R1", "R2" }, first.Nodes.Cast<TreeNode>().Select(n => n.Tag).OfType<Ngcr2s_Band>().Select(b => b.ArrayId));
                Assert.Equal(new[] { "Y1" }, second.Nodes.Cast<TreeNode>().Select(n => n.Tag).OfType<Ngcr2s_Band>().Select(b => b.ArrayId));
                Assert.Equal("0002", ((Ngcr2s_OEM)child(second, "OEM").Tag).OEM_SequenceNo);

                TreeNode bandNode = child(tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "ANT-A"), "Band 2");
                // Selecting the node must put that exact band object into the property grid.
                tree.SelectedNode = bandNode;
                Ngcr2s_Band band = (Ngcr2s_Band)bandNode.Tag;
                Assert.Same(band, grid.SelectedObject);
                GridItem root = grid.SelectedGridItem;
                // Climbs to the root grid item, so the search below covers every category.
                while (root.Parent != null)
                    root = root.Parent;
                GridItem maxTilt = all(root).Single(i => i.PropertyDescriptor != null && i.PropertyDescriptor.Name == "MaxTilt");
                // Setting the value through the descriptor raises no PropertyValueChanged event.
                // So the form's private handler is called by reflection, with 10.0 as the old
                // value.
                maxTilt.PropertyDescriptor.SetValue(band, 15.5f);
                typeof(frmMain).GetMethod("pgPart_PropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { grid, new PropertyValueChangedEventArgs(maxTilt, 10.0f) });
                ((Button)form.Controls.Find("btnSaveModel", true)[0]).PerformClick();

                // Loading again reads what was saved. Bands[1] is Band 2 and must now hold 15.5,
                // while Band 1 keeps its 12.0.
                load.PerformClick();
                Ngcr2sModel reloaded = Global.Ngcr2sFiles.Single(m => m.Header.AntennaModel == "ANT-A");
                Assert.Equal(15.5f, reloaded.Bands[1].MaxTilt);
                Assert.Equal(12.0f, reloaded.Bands[0].MaxTilt);
                form.Close();
            }
        }

        /// <summary>
        /// Depth-first: yields the item itself, then the descendants of each child in turn.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<GridItem> all(GridItem item)
        {
            yield return item;
            foreach (GridItem child in item.GridItems)
                foreach (GridItem descendant in all(child))
                    yield return descendant;
        }
    }
}
