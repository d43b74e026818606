/*
 * These tests exercise the registry repair main window against Uninstall entries that each test
 * writes under HKLM. They check which entries become rows, the header check box, the log file, the
 * delete script, refresh, and the notice dialogs. The constructor and Dispose reset the shared
 * registry key and the script files around every test. Open and ClickAndRead wrap each step in a
 * DialogCloser, which answers and counts the modal dialogs the form raises. Test parallelization
 * is turned off because every test shares one registry key and one working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegistryRepairApplication.Tests
{
    /// <summary>
    /// Drives the main window as Program.Main builds it, on entries each test writes into the
    /// temporary registry that the README's test command names.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// This path is relative to HKLM. The delete script is expected to add the Wow6432Node
        /// segment to it on AMD64 and to leave it out on x86.
        /// </summary>
        private const string UninstallPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        /// <summary>
        /// Every opened form is recorded here so Dispose can close it, including both forms from
        /// the missing-entries test.
        /// </summary>
        private readonly List<Form> forms = new List<Form>();

        /// <summary>
        /// xUnit builds a fresh instance for each test, so this runs before every test. Creating
        /// the Uninstall key lets tests that add no entries still open the form.
        /// </summary>
        public FormTests()
        {
            SetArchitecture("AMD64");
            Registry.LocalMachine.CreateSubKey(UninstallPath).Close();
            DeleteScripts();
        }

        /// <summary>
        /// Forms are closed before their registry key goes away. Passing false stops the tree
        /// deletion from throwing when a test has already removed the key.
        /// </summary>
        public void Dispose()
        {
            foreach (Form form in forms)
            {
                form.Close();
            }
            Registry.LocalMachine.DeleteSubKeyTree(UninstallPath, false);
            DeleteScripts();
        }

        [Fact]
        public void ListsBracedGuidEntriesOfThePublisherOnly()
        {
            // Both publisher spellings are expected as rows, and so is the SystemComponent entry.
            // The other maker, the unbraced key and the key with no Publisher value are expected
            // to be left out.
            AddEntry("{11111111-2222-3333-4444-555555555555}", "Cypress Semiconductor", "Flash Tool A");
            AddEntry("{22222222-2222-3333-4444-555555555555}", "Cypress", "Driver Pack B", "SystemComponent", "1");
            AddEntry("{33333333-2222-3333-4444-555555555555}", "Other Maker", "Other Tool");
            AddEntry("NotAGuidKey", "Cypress", "Loose Tool");
            Registry.LocalMachine.CreateSubKey(UninstallPath + "\\{44444444-2222-3333-4444-555555555555}").SetValue("DisplayName", "No Publisher");

            FormRegistryRepairApp form = Open(0);

            // The serial numbers must run 1 and 2. The row order is not fixed, so each name is
            // paired with its GUID, shown without braces, and the pairs are sorted before
            // comparing.
            Assert.Equal(new[] { "1", "2" }, Texts(form, "VeltrixSoftwareSno#"));
            Assert.Equal(new[] { "Driver Pack B 22222222-2222-3333-4444-555555555555", "Flash Tool A 11111111-2222-3333-4444-555555555555" },
                Enumerable.Range(0, 2).Select(i => Find(form, "VeltrixSoftware#" + i).Text + " " + Find(form, "VeltrixSoftwareGUID#" + i).Text).OrderBy(s => s));
        }

        [Fact]
        public void HeaderBoxSelectsAndClearsEveryRow()
        {
            AddEntry("{11111111-2222-3333-4444-555555555555}", "Cypress", "Flash Tool A");
            AddEntry("{22222222-2222-3333-4444-555555555555}", "Cypress", "Driver Pack B");
            FormRegistryRepairApp form = Open(0);

            // The header box is the one named CheckBox#-1. Click raises its Click handler the way
            // a mouse does, which setting Checked would not do.
            Click((CheckBox)Find(form, "CheckBox#-1"));
            Assert.True(RowBoxes(form).All(box => box.Checked));
            Click((CheckBox)Find(form, "CheckBox#-1"));
            Assert.True(RowBoxes(form).All(box => !box.Checked));
        }

        [Fact]
        public void CreateLogFileWritesArchitectureValuesAndNonSystemNames()
        {
            AddEntry("{11111111-2222-3333-4444-555555555555}", "Cypress", "Flash Tool A", "DisplayVersion", "3.4.5");
            AddEntry("{22222222-2222-3333-4444-555555555555}", "Cypress", "Driver Pack B", "SystemComponent", "1");
            FormRegistryRepairApp form = Open(0);

            string log = ClickAndRead(form, "Create Log File", "VeltrixLogFile.log");
            Assert.StartsWith("OS details : ", log);
            // AMD64 must be reported as x64 at the end of the first line.
            Assert.EndsWith("x64", log.Split('\n')[0].TrimEnd());
            Assert.Contains("DisplayVersion   :   3.4.5", log);
            Assert.Contains("SystemComponent   :   1", log);
            // Only the text after this heading is searched. This keeps the SystemComponent entry's
            // values, which appear earlier, from matching the absence check.
            string names = log.Substring(log.IndexOf("Software installed are"));
            Assert.Contains("1   Flash Tool A", names);
            Assert.DoesNotContain("Driver Pack B", names);

            // Changing the value after the form is open shows that the architecture is read on
            // each click, not only at load.
            SetArchitecture("x86");
            Assert.EndsWith("x86", ClickAndRead(form, "Create Log File", "VeltrixLogFile.log").Split('\n')[0].TrimEnd());
        }

        [Fact]
        public void DeleteKeepsScriptForCheckedRowsOnly()
        {
            AddEntry("{12345678-abcd-ef01-2345-6789abcdef01}", "Cypress", "Flash Tool A");
            AddEntry("{22222222-2222-3333-4444-555555555555}", "Cypress", "Driver Pack B");
            FormRegistryRepairApp form = Open(0);
            // The number after '#' links a row's check box to the name label of the same row. Only
            // Checked is set here, so no click handler runs.
            RowBoxes(form).Single(box => Find(form, "VeltrixSoftware#" + box.Name.Split('#')[1]).Text == "Flash Tool A").Checked = true;

            // Yes answers the delete confirmation. Passing no file name makes ClickAndRead read
            // the single numbered script.
            string script = ClickAndRead(form, "Delete Selected Registry Button", null, DialogResult.Yes);
            Assert.Contains("REM Flash Tool A", script);
            // Lines are split and stripped of '\r' so the msiexec line must match exactly,
            // including its two spaces.
            Assert.Contains("msiexec /x  {12345678-abcd-ef01-2345-6789abcdef01}", script.Split('\n').Select(line => line.TrimEnd('\r')));
            Assert.Contains("REG DELETE HKLM\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{12345678-abcd-ef01-2345-6789abcdef01}  /f", script);
            // This expects the packed product code. The first three GUID groups are reversed:
            // 12345678→87654321, abcd→dcba, ef01→10fe. In the remaining groups each byte pair is
            // swapped: 2345→3254, 6789abcdef01→7698badcfe10.
            Assert.Contains("REG DELETE HKCR\\Installer\\Products\\87654321dcba10fe32547698badcfe10  /f", script);
            Assert.DoesNotContain("Driver Pack B", script);
            Assert.DoesNotContain("22222222", script);

            // The first script is removed so ClickAndRead can still find exactly one file.
            DeleteScripts();
            SetArchitecture("x86");
            ((CheckBox)Find(form, "UninstallCheckBox")).Checked = false;
            script = ClickAndRead(form, "Delete Selected Registry Button", null, DialogResult.Yes);
            Assert.DoesNotContain("msiexec", script);
            Assert.Contains("REG DELETE HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{12345678-abcd-ef01-2345-6789abcdef01}  /f", script);
        }

        [Fact]
        public void RefreshListsNewEntryOnceEach()
        {
            AddEntry("{11111111-2222-3333-4444-555555555555}", "Cypress", "Flash Tool A");
            FormRegistryRepairApp form = Open(0);
            // This entry is added after the form loads, so only the refresh can show it.
            AddEntry("{22222222-2222-3333-4444-555555555555}", "Cypress", "Driver Pack B");

            ((Button)Find(form, "Refresh Registry Button")).PerformClick();

            // These counts prove the rows were rebuilt and not appended: two serials, three check
            // boxes (the header plus two rows), and one refresh button.
            Assert.Equal(new[] { "1", "2" }, Texts(form, "VeltrixSoftwareSno#"));
            Assert.Equal(new[] { "Driver Pack B", "Flash Tool A" }, Texts(form, "VeltrixSoftware#").OrderBy(s => s));
            Assert.Equal(2, Texts(form, "VeltrixSoftwareGUID#").Length);
            Assert.Equal(3, form.Controls.Cast<Control>().Count(c => c.Name.StartsWith("CheckBox#")));
            Assert.Single(form.Controls.Find("Refresh Registry Button", false));
        }

        [Fact]
        public void DeleteWithNothingCheckedAsksNoConfirmation()
        {
            AddEntry("{11111111-2222-3333-4444-555555555555}", "Cypress", "Flash Tool A");
            FormRegistryRepairApp form = Open(0);

            using (DialogCloser dialogs = new DialogCloser(DialogResult.Yes))
            {
                ((Button)Find(form, "Delete Selected Registry Button")).PerformClick();
                // Although the answer is Yes, exactly one dialog is expected, and no script file
                // may be written.
                Assert.Equal(1, dialogs.Closed);
            }
            Assert.Empty(Directory.GetFiles(".", "CommandsToDeleteSelectedRegistry_*"));
        }

        [Fact]
        public void MissingEntriesOrUninstallKeyShowDialogAndNoRows()
        {
            AddEntry("{33333333-2222-3333-4444-555555555555}", "Other Maker", "Other Tool");
            // A list with no matching entries is expected to raise one dialog and to add neither
            // the log button nor the refresh button.
            FormRegistryRepairApp form = Open(1);
            Assert.Empty(form.Controls.Find("Create Log File", false));
            Assert.Empty(form.Controls.Find("Refresh Registry Button", false));

            // Removing the whole Uninstall key must also raise exactly one dialog and add no rows.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallPath);
            form = Open(1);
            Assert.Empty(form.Controls.Find("CheckBox#0", false));
            Assert.Empty(form.Controls.Find("Create Log File", false));
        }

        private FormRegistryRepairApp Open(int expectedDialogs)
        {
            // The closer starts before the form is constructed, so dialogs raised while it is
            // built or shown are answered too. A modal dialog runs its own message loop, and the
            // timer's Tick fires inside that loop.
            using (DialogCloser dialogs = new DialogCloser(DialogResult.OK))
            {
                FormRegistryRepairApp form = new FormRegistryRepairApp();
                forms.Add(form);
                form.Show();
                // This processes the messages queued by Show before the dialog count is checked.
                Application.DoEvents();
                Assert.Equal(expectedDialogs, dialogs.Closed);
                return form;
            }
        }

        /// <summary>Clicks a button, closing the dialogs it opens, and reads the file it wrote
        /// (the one numbered delete script when no name is given).</summary>
        private static string ClickAndRead(Form form, string button, string file, DialogResult answer = DialogResult.OK)
        {
            // Disposing the closer after the click stops the timer once the click has returned.
            using (new DialogCloser(answer))
            {
                ((Button)Find(form, button)).PerformClick();
            }
            // Single throws if the click wrote no script or if an earlier script remains.
            return File.ReadAllText(file ?? Directory.GetFiles(".", "CommandsToDeleteSelectedRegistry_*.txt").Single());
        }

        private static void Click(CheckBox box)
        {
            // What a mouse click does: CheckBox.OnClick toggles the box, then raises Click.
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// The search covers only the form's direct children. Single fails when a name is missing
        /// or appears twice.
        /// </summary>
        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, false).Single();
        }

        private static string[] Texts(Form form, string namePrefix)
        {
            // Names are sorted as strings. With ten or more rows, "#10" would come before "#2".
            return form.Controls.Cast<Control>().Where(c => c.Name.StartsWith(namePrefix)).OrderBy(c => c.Name).Select(c => c.Text).ToArray();
        }

        private static CheckBox[] RowBoxes(Form form)
        {
            // The header box is excluded, so only the per-row boxes are returned.
            return form.Controls.OfType<CheckBox>().Where(box => box.Name.StartsWith("CheckBox#") && box.Name != "CheckBox#-1").ToArray();
        }

        /// <summary>
        /// Extra arguments are read as name/value pairs, so an odd count throws. All values are
        /// stored as strings.
        /// </summary>
        private static void AddEntry(string key, string publisher, string displayName, params string[] moreNamesAndValues)
        {
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(UninstallPath + "\\" + key))
            {
                entry.SetValue("DisplayName", displayName);
                entry.SetValue("Publisher", publisher);
                for (int i = 0; i < moreNamesAndValues.Length; i += 2)
                {
                    entry.SetValue(moreNamesAndValues[i], moreNamesAndValues[i + 1]);
                }
            }
        }

        private static void SetArchitecture(string architecture)
        {
            // The architecture is written to the registry so the form sees the chosen value
            // whenever it reads it.
            Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment").SetValue("PROCESSOR_ARCHITECTURE", architecture);
        }

        private static void DeleteScripts()
        {
            // This pattern is broader than ClickAndRead's, so it also removes script files named
            // without the '_' suffix.
            foreach (string script in Directory.GetFiles(".", "CommandsToDeleteSelectedRegistry*"))
            {
                File.Delete(script);
            }
        }
    }

    /// <summary>
    /// Closes each message box that opens while it lives (under Mono a form in
    /// Application.OpenForms), answering with the given result, and counts them.
    /// </summary>
    internal sealed class DialogCloser : IDisposable
    {
        /// <summary>
        /// This is the Windows Forms timer, so Tick runs on the UI thread, and only while messages
        /// are being pumped.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };

        public int Closed { get; private set; }

        public DialogCloser(DialogResult answer)
        {
            timer.Tick += (sender, e) =>
            {
                // Setting DialogResult on a modal form closes it with that answer.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    Closed++;
                    dialog.DialogResult = answer;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            // Disposing the timer stops further ticks, so later dialogs stay open.
            timer.Dispose();
        }
    }
}
