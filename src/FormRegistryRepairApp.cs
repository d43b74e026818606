/*
 * Lists the machine's uninstall registry entries whose Publisher equals one of two fixed strings
 * and whose key name is 38 characters long, showing one row per entry with a serial number, a
 * checkbox, the display name and the GUID. ReadCypressSoftware builds the header, the rows and the
 * buttons, and it keeps each matching subkey open in uninstallCypressKeyList, whose index i lines
 * up with row i in every row-control list. The log button writes each kept key's values and a list
 * of names to a text file. The delete button writes a batch script of msiexec and REG DELETE
 * commands for the checked rows, runs it after the user confirms, then renames it to a numbered
 * .txt file. refreshData closes the kept keys, removes every added control and calls
 * ReadCypressSoftware again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace RegistryRepairApplication
{
    public partial class FormRegistryRepairApp : Form
    {
        /// <summary>
        /// Index of the last listed row, where -1 means no rows. Loops run from 0 to this value
        /// inclusive, so each row list holds countNoOfSoftware + 1 items.
        /// </summary>
        private int countNoOfSoftware = -1;
        /// <summary>
        /// Y position in pixels for the next control row. The header sits at 60, each row adds 20
        /// before it is placed, and the buttons go 33 below the last row. refreshData resets it to
        /// 60.
        /// </summary>
        private int verticalPos = 60;
        /// <summary>
        /// Subkeys of the listed entries, left open after reading so that the log and delete
        /// actions can read their values. They are closed only in refreshData.
        /// </summary>
        private List<RegistryKey> uninstallCypressKeyList = new List<RegistryKey>();

        // Fixed Label and the check box
        private Label SNoLabel = new Label();
        /// <summary>
        /// Header checkbox. Clicking it copies its state to every row checkbox.
        /// </summary>
        private CheckBox chckBox = new CheckBox();
        private Label productLabel = new Label();
        private Label gUIDLabel = new Label();
        /// <summary>
        /// While checked, the delete script adds an msiexec /x line before the REG DELETE lines of
        /// each selected entry. ReadCypressSoftware checks it on every build.
        /// </summary>
        private CheckBox uninstallChckBox = new CheckBox();
        // Dynamically added Labels and checkbox
        private List<Label> sNoLabelList = new List<Label>();
        /// <summary>
        /// Row checkboxes. delete_Click walks them in order, so position i maps to
        /// uninstallCypressKeyList[i].
        /// </summary>
        private List<CheckBox> cypressSoftwareCheck = new List<CheckBox>();
        private List<Label> cypressSoftwareName = new List<Label>();
        /// <summary>
        /// Labels showing each row's GUID without its braces.
        /// </summary>
        private List<Label> gUIDLabelList = new List<Label>();

        private Button createLogFileButton = new Button();
        private Button deleteSelectedButton = new Button();
        private Button refreshButton = new Button();
        /// <summary>
        /// Display names of the listed entries that lack SystemComponent = 1. It is emptied and
        /// refilled on each read, and it forms the last section of the log file.
        /// </summary>
        private List<string> nameOfInstalledSoftware = new List<string>();

        public FormRegistryRepairApp()
        {
            // An exception from building the form or reading the registry is shown in a message
            // box instead of leaving the constructor, so the form still opens with whatever
            // controls were added before the failure.
            try
            {
                InitializeComponent();
                ReadCypressSoftware();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception in main : " + exc.Message);
            }
        }

        /// <summary>
        /// Opened by ReadCypressSoftware and closed by refreshData before it is opened again.
        /// </summary>
        private RegistryKey uninstallKey;
       
        /// <summary>
        /// Called by the constructor and by refreshData. It appends to the row lists and takes its
        /// numbering from countNoOfSoftware and verticalPos, so those must be reset and the old
        /// controls removed before any second call.
        /// </summary>
        private void ReadCypressSoftware()
        {
            try
            {
                // OpenSubKey returns null for a missing key, so a gap anywhere in this chain
                // throws on the next call and is caught below. The key opens read-only, and which
                // registry view it reads depends on the process bitness through WOW64 redirection.
                uninstallKey = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");
 
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unable to read registry of the Operating system : Conatct Veltrix Tech Support \n Source of Exception is : " + exc.Source);
                // Returning here leaves the form without any header, rows or buttons.
                return;
            }
        
            // SNo lable 
            SNoLabel.Location = new Point(12, verticalPos);
            // The header uses the same x columns as the rows: 12 for the serial number, 46 for the
            // checkbox, 67 for the name and 587 for the GUID.
            SNoLabel.Name =  "Sno";
            SNoLabel.Size = new System.Drawing.Size(28, 12);
            SNoLabel.Text = "SNo";
            this.Controls.Add(SNoLabel);
        
           // Check Box
            chckBox.AutoSize = true;
            chckBox.Location = new System.Drawing.Point(46, verticalPos);
            // countNoOfSoftware is -1 on entry, so this name is "CheckBox#-1" and the tab index is
            // 0, set apart from the row checkboxes, which are numbered from 0 and tabbed from 1.
            chckBox.Name = "CheckBox#" + countNoOfSoftware.ToString();
            chckBox.Size = new System.Drawing.Size(15, 12);
            chckBox.TabIndex = countNoOfSoftware + 1;
            chckBox.UseVisualStyleBackColor = true;
            chckBox.Click += chckBox_Click;
            this.Controls.Add(chckBox);

            // Product Name Label
            productLabel.Location = new System.Drawing.Point(67, verticalPos);
            productLabel.Name = "Sno";
            productLabel.Size = new System.Drawing.Size(75, 13);
            productLabel.Text = "Product Name";
            this.Controls.Add(productLabel);

            //Product ID fix
           
            gUIDLabel.Location = new System.Drawing.Point(587, verticalPos);
            gUIDLabel.Name = "Sno";
            gUIDLabel.Size = new System.Drawing.Size(74, 13);
            gUIDLabel.Text = "GUID";
            this.Controls.Add(gUIDLabel);

            //To form the list of installed software
            for (int i = nameOfInstalledSoftware.Count - 1; i >= 0;i-- )
            {
                nameOfInstalledSoftware.RemoveAt(i);
            }
            
            bool hasDisplayName, hasPublisher;
            foreach(string key in uninstallKey.GetSubKeyNames())
            {
                RegistryKey subKey = uninstallKey.OpenSubKey(key);
                hasDisplayName = false;
                hasPublisher = false;
                // Stops scanning once both DisplayName and Publisher have been seen. Matching is
                // exact and case-sensitive.
                foreach(string value in subKey.GetValueNames()) 
                {
                    if(value == "DisplayName")
                    {
                        hasDisplayName = true;
                    }
                    if(value == "Publisher")
                    {
                        hasPublisher = true;
                    }
                    if(hasDisplayName)
                    {
                        if(hasPublisher)
                        {
                            break;
                        }
                    }
                }
                // Only entries holding both values go on. That presence check lets the GetValue
                // calls below read them without a null result.
                if(hasDisplayName)
                {
                    if(hasPublisher)
                    {
                        // The Publisher text must equal one of the two strings exactly. Any other
                        // spelling or case is skipped.
                        if((subKey.GetValue("Publisher").ToString() == "Cypress Semiconductor" ) || (subKey.GetValue("Publisher").ToString() == "Cypress"))
                        {
                            // Only keys named by a GUID in braces are listed
                            if (key.Substring(key.LastIndexOf('\\') + 1).Length == 38)
                            {
                                // The row moves down before it is placed, so the first row sits at
                                // 80 and the second at 100.
                                verticalPos += 20;
                                sNoLabelList.Add(new Label());
                                // Incrementing first makes i the new index. After each Add below,
                                // it equals Count - 1 of that list.
                                countNoOfSoftware++;
                                int i = countNoOfSoftware;
                                sNoLabelList[i].AutoSize = true;
                                sNoLabelList[i].Location = new System.Drawing.Point(12, verticalPos);
                                sNoLabelList[i].Name = "VeltrixSoftwareSno#" + i.ToString();
                                sNoLabelList[i].Size = new System.Drawing.Size(28, 12);
                                // The serial number shown is 1-based, while control names use the
                                // 0-based index.
                                sNoLabelList[i].Text = (i + 1).ToString();
                                this.Controls.Add(sNoLabelList[i]);

                                cypressSoftwareCheck.Add(new CheckBox());
                                cypressSoftwareCheck[i].AutoSize = true;
                                cypressSoftwareCheck[i].Location = new System.Drawing.Point(46, verticalPos);
                                cypressSoftwareCheck[i].Name = "CheckBox#" + i.ToString();
                                cypressSoftwareCheck[i].Size = new System.Drawing.Size(15, 12);
                                cypressSoftwareCheck[i].TabIndex = i + 1;
                                cypressSoftwareCheck[i].UseVisualStyleBackColor = true;
                                this.Controls.Add(cypressSoftwareCheck[i]);

                                // Storing the subkey here keeps it open, because the Close at the
                                // end of the loop skips keys held in this list.
                                uninstallCypressKeyList.Add(subKey);
                                cypressSoftwareName.Add(new Label());
                                cypressSoftwareName[i].AutoSize = true;
                                cypressSoftwareName[i].Location = new System.Drawing.Point(67, verticalPos);
                                cypressSoftwareName[i].Name = "VeltrixSoftware#" + i.ToString();
                                cypressSoftwareName[i].Size = new System.Drawing.Size(75, 13);

                                cypressSoftwareName[i].Text = subKey.GetValue("DisplayName").ToString();
                                this.Controls.Add(cypressSoftwareName[i]);

                                gUIDLabelList.Add(new Label());
                                gUIDLabelList[i].AutoSize = true;
                                gUIDLabelList[i].Location = new System.Drawing.Point(587, verticalPos);
                                gUIDLabelList[i].Name = "VeltrixSoftwareGUID#" + i.ToString();
                                gUIDLabelList[i].Size = new System.Drawing.Size(74, 12);
                                // RegistryKey.ToString gives the full key path. Skipping the last
                                // backslash and the opening brace (+2) and then taking 36
                                // characters drops both braces:
                                // "...\Uninstall\{12345678-ABCD-EF01-2345-6789ABCDEF01}" becomes
                                // "12345678-ABCD-EF01-2345-6789ABCDEF01".
                                gUIDLabelList[i].Text = uninstallCypressKeyList[i].ToString().Substring(uninstallCypressKeyList[i].ToString().LastIndexOf('\\') + 2, 36);
                                this.Controls.Add(gUIDLabelList[i]);

                                string[] valueNames = subKey.GetValueNames();
                                bool containsSystemComponent=false;
                                string displayName = null;

                                foreach(string valueName in valueNames)
                                {
                                    // Entries flagged SystemComponent = 1 still get a row and can
                                    // still be deleted. They are only left out of
                                    // nameOfInstalledSoftware and so out of the log's closing
                                    // list. The check compares text, so a DWORD holding 1 matches.
                                    if ((valueName == "SystemComponent") && (subKey.GetValue(valueName).ToString().Equals("1")))
                                    {
                                        containsSystemComponent = true;
                                    }
                                    if(valueName == "DisplayName")
                                    {
                                        displayName = subKey.GetValue(valueName).ToString();
                                    }
                                }
                                if (!containsSystemComponent)
                                {
                                    nameOfInstalledSoftware.Add(displayName);
                                }
                            }
                        }           
                    }
                }
                // Keys kept in uninstallCypressKeyList stay open for the log and delete actions.
                if (!uninstallCypressKeyList.Contains(subKey))
                {
                    subKey.Close();
                }
            }
            
            // With no matching entry the method stops before the log, delete, refresh and
            // "uninstall" controls are added, so none of those actions is available.
            if (countNoOfSoftware == -1)
            {        
                MessageBox.Show("Veltrix Software is not installed on this PC :");
                return;
            }

            // Create log file button
            verticalPos += 33;
            createLogFileButton.Location = new System.Drawing.Point(300, verticalPos);
            createLogFileButton.Name = "Create Log File";
            createLogFileButton.Size = new System.Drawing.Size(75, 23);
            createLogFileButton.TabIndex = countNoOfSoftware + 2;
            createLogFileButton.Text = "Create Log File";
            createLogFileButton.UseVisualStyleBackColor = true;
            // refreshData detaches this handler and the other two button handlers before calling
            // back in, so each click runs its action only once.
            createLogFileButton.Click += create_Click;
            this.Controls.Add(createLogFileButton);


            // Delete the selected check box button
            deleteSelectedButton.Location = new System.Drawing.Point(400, verticalPos);
            deleteSelectedButton.Name = "Delete Selected Registry Button";
            deleteSelectedButton.Size = new System.Drawing.Size(75, 23);
            deleteSelectedButton.TabIndex = countNoOfSoftware + 3;
            deleteSelectedButton.Text = "Delete";
            deleteSelectedButton.UseVisualStyleBackColor = true;
            deleteSelectedButton.Click += delete_Click;
            this.Controls.Add(deleteSelectedButton);

            // refresh button
            refreshButton.Location = new System.Drawing.Point(500, verticalPos);
            refreshButton.Name = "Refresh Registry Button";
            refreshButton.Size = new System.Drawing.Size(75, 23);
            refreshButton.TabIndex = countNoOfSoftware + 3;
            refreshButton.Text = "Refresh";
            refreshButton.UseVisualStyleBackColor = true;
            refreshButton.Click += refresh_Click;
            this.Controls.Add(refreshButton);

            // uninstall check box
            uninstallChckBox.AutoSize = true;
            // The checkbox sits 6 pixels lower than the buttons on the same row.
            uninstallChckBox.Location = new System.Drawing.Point(600, verticalPos+6);
            uninstallChckBox.Name = "UninstallCheckBox";
            uninstallChckBox.Size = new System.Drawing.Size(15, 12);
            uninstallChckBox.UseVisualStyleBackColor = true;
            // Re-checked on every build, so a refresh brings back the msiexec lines.
            uninstallChckBox.Checked = true;
            this.Controls.Add(uninstallChckBox);
        }

        private void refresh_Click(object sender, EventArgs e)
        {
                  refreshData(); 
        }

        /// <summary>
        /// Removes the row controls while countNoOfSoftware still holds the old last index. It then
        /// closes the kept keys and the Uninstall key, resets the counters, removes the header, the
        /// buttons and the "uninstall" checkbox, detaches the button handlers, and rebuilds.
        /// </summary>
        private void refreshData()
        {
            // This loop must run before the reset below, because it relies on the old count to
            // reach every row.
            for (int i = 0; i <= countNoOfSoftware; i++)
            {
                this.Controls.Remove(sNoLabelList[i]);
                this.Controls.Remove(cypressSoftwareCheck[i]);
                this.Controls.Remove(cypressSoftwareName[i]);
                this.Controls.Remove(gUIDLabelList[i]);
            }
           
            sNoLabelList.Clear();
            cypressSoftwareCheck.Clear();
            cypressSoftwareName.Clear();
            gUIDLabelList.Clear();
            // These keys were left open by ReadCypressSoftware. Closing them here pairs with that.
            foreach (RegistryKey cypressKey in uninstallCypressKeyList)
            {
                cypressKey.Close();
            }
            uninstallCypressKeyList.Clear();
            uninstallKey.Close();
            countNoOfSoftware = -1;
            verticalPos = 60;

            this.Controls.Remove(SNoLabel);
            this.Controls.Remove(chckBox);
            this.Controls.Remove(productLabel);
            this.Controls.Remove(gUIDLabel);
            this.Controls.Remove(uninstallChckBox);
            this.Controls.Remove(deleteSelectedButton);
            this.Controls.Remove(createLogFileButton);
            this.Controls.Remove(refreshButton);

            // ReadCypressSoftware attaches these handlers again. Without the removal, one click
            // would write or delete twice.
            createLogFileButton.Click -= create_Click;
            deleteSelectedButton.Click -= delete_Click;
            refreshButton.Click -= refresh_Click;

            ReadCypressSoftware();
 
        }

        /// <summary>
        /// Reads PROCESSOR_ARCHITECTURE from the system environment key and returns the
        /// OperatingSystem text followed by three spaces and a label. Only the exact value "x86"
        /// gets "x86"; any other value gets "x64".
        /// </summary>
        private string getArchitectureOfOS()
        {
            string architecture=null;
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment");
            string processorArchitecture = (string)registryKey.GetValue("PROCESSOR_ARCHITECTURE");
            registryKey.Close();
            // A missing value gives null here, and Equals would then throw.
            if (processorArchitecture.Equals("x86"))
            {
                 architecture= System.Environment.OSVersion +  "   x86";      
            }
            else
            {
                 architecture= System.Environment.OSVersion +  "   x64";      
            }
            return architecture;
        }

        /// <summary>
        /// Chooses the registry path prefix used in the REG DELETE lines, using the same
        /// architecture test as getArchitectureOfOS. It is the native Uninstall path for "x86" and
        /// the Wow6432Node path otherwise. The trailing backslash lets a braced GUID be appended
        /// directly.
        /// </summary>
        private string getPathOfUninstallStringBasedOnOS()
        {
            string pathOfUninstall=null;
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment");
            string processorArchitecture = (string)registryKey.GetValue("PROCESSOR_ARCHITECTURE");
            registryKey.Close();
            if (processorArchitecture.Equals("x86"))
            {
                 pathOfUninstall = "HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";  

            }
            else
            {
                 pathOfUninstall = "HKLM\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";      
            }
            
            return pathOfUninstall;
        }
        

        /// <summary>
        /// Writes a script for the checked rows to CommandsToDeleteSelectedRegistry.txt in the
        /// current directory, replacing any file of that name. If at least one row is checked and
        /// the user confirms, the script is renamed to .bat, run and waited on, renamed back to a
        /// numbered .txt, and the list is rebuilt. With no row checked, the .txt holds only its
        /// header lines and stays in place.
        /// </summary>
        private void delete_Click(object sender, EventArgs e)
        {

            // Creating file for commands to delete selected registry entries
            string fileName = "CommandsToDeleteSelectedRegistry.txt";
            // Counts up with the foreach so that checkbox i maps to uninstallCypressKeyList[i].
            int i = -1;
            bool selectedRegistry = false;
            string filePath = System.IO.Directory.GetCurrentDirectory();
            filePath = filePath + "\\" + fileName;
            // Disposing the writer at the end of this block flushes the script before it is
            // renamed and run.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(filePath))
            {

                //Adding system information to the file
                file.WriteLine("::  OS details : " +getArchitectureOfOS() );

                file.WriteLine("");
                // Stops cmd from echoing each command as it runs.
                file.WriteLine("@ECHO OFF");
                file.WriteLine(""); 

                string toAdd = null;
                string pathOfUninstall = getPathOfUninstallStringBasedOnOS();

                foreach (CheckBox checkBox in cypressSoftwareCheck)
                {
                    i++;
                    if (checkBox.Checked)
                    {

                        // Only for Msiexec command have GUID name rest for all the commands remove '{ }'
                        selectedRegistry = true;

                        // The REM line names the entry in the script without running anything.
                        toAdd = "REM " + uninstallCypressKeyList[i].GetValue("DisplayName").ToString() + " ";
                        file.WriteLine(toAdd);
                        file.WriteLine("");

                        string registryKeyString = uninstallCypressKeyList[i].ToString();
                        // The same 36-character slice as the GUID label: the GUID without its
                        // braces.
                        registryKeyString = registryKeyString.Substring(registryKeyString.LastIndexOf('\\') + 2, 36);
                        
                        if (uninstallChckBox.Checked)
                        {
                            // msiexec takes the braced product code, so the braces are put back
                            // around the GUID.
                            toAdd = "msiexec /x  {" + registryKeyString + "}";
                            file.WriteLine(toAdd);
                        }
                        //1)	REG DELETE HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ 7312AFB4-7F51-4B2D-994C-569397BFFEE7 }    /f
                        toAdd = "REG DELETE " + pathOfUninstall + "{" + registryKeyString + "}  /f";
                        file.WriteLine(toAdd);

                        //2)	REG DELETE HKCR\Installer\Products\01DCE49A87BB4284A8E636973776A1D4  /f
                        toAdd = "REG DELETE HKCR\\Installer\\Products\\" + getMicrosoftConvertedKey(registryKeyString) + "  /f \n\n";
                        // getMicrosoftConvertedKey turns the GUID into the 32-character form used
                        // under Installer\Products. The embedded "\n\n" plus WriteLine leaves
                        // blank lines between entries.
                        file.WriteLine(toAdd);

                        file.WriteLine("");
                        file.WriteLine("");
                    }
                }
            }
          

            // Nothing checked leads to the else branch, and the header-only .txt stays in the
            // directory.
            if (selectedRegistry)
            {
                DialogResult confirmationDialog = MessageBox.Show("Do you want to delete the selected registry entries", "Confirm Message Box", MessageBoxButtons.YesNo);

                if (confirmationDialog == DialogResult.Yes)
                {
                    // Rename the file as bat file
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                    // FileInfo.MoveTo also moves the instance to the new path, so fileInfo now
                    // refers to the .bat file.
                    fileInfo.MoveTo(System.IO.Path.ChangeExtension(filePath, ".bat"));
                    filePath = fileInfo.FullName;
                   
                    // execute the created bat file
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                    // Shell execution lets the .bat open through its file association, which runs
                    // it in cmd.
                    info.UseShellExecute = true;
                    info.WorkingDirectory = Environment.CurrentDirectory;
                    info.FileName = filePath;
                    proc.StartInfo = info;

                    try
                    {
                        proc.Start();
                        // WaitForExit blocks the UI thread until the script ends, so the rebuild
                        // that follows reads the registry after the commands have run.
                        proc.WaitForExit();
                      
                        //Rename the bat file to text file
                        fileInfo.MoveTo(System.IO.Path.ChangeExtension(filePath, ".txt"));
                        filePath = fileInfo.FullName;
                        // In case for multiple file appending of the file name
                        System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(fileInfo.DirectoryName);
                        System.IO.FileInfo[] Files = dirInfo.GetFiles("CommandsToDeleteSelectedRegistry*.*");
                        // The search starts at the count of files matching the prefix, which
                        // includes this one, and moves up until no found entry has that name. For
                        // example, with the plain .txt and _1.txt present, the count is 2 and the
                        // file becomes _2.txt. If _2.txt were already there, it would become
                        // _3.txt.
                        int fileNameIndex = Files.Length;
                        while(true)
                        {
                            bool fileNameIndexExists = false;
                            for(int index=0;index<Files.Length;index++)
                            {
                                if(string.Equals("CommandsToDeleteSelectedRegistry_" + fileNameIndex.ToString()+ ".txt", Files[index].ToString()))
                                {
                                    fileNameIndexExists = true;
                                    break;
                                }
                            }
                            if (!fileNameIndexExists)
                            {
                                System.IO.File.Move(fileInfo.FullName, System.IO.Path.Combine(fileInfo.DirectoryName, "CommandsToDeleteSelectedRegistry_" + fileNameIndex.ToString() + ".txt"));
                                break;
                            }
                            fileNameIndex++;
                        }
                       
                        MessageBox.Show("Selected registries are deleted :");
                    }
                    catch (Exception exc)
                    {
                        // If starting the script fails, it is still renamed to a numbered .txt
                        // and the user is told that nothing was deleted. Here the number is the
                        // file count plus one, with no check for an existing name, and the list
                        // is not refreshed.
                        fileInfo.MoveTo(System.IO.Path.ChangeExtension(filePath, ".txt"));
                        filePath = fileInfo.FullName;
                        // In case for multiple file appending of the file name
                        System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(fileInfo.DirectoryName);
                        System.IO.FileInfo[] Files = dirInfo.GetFiles("CommandsToDeleteSelectedRegistry*.*");
                        System.IO.File.Move(fileInfo.FullName, System.IO.Path.Combine(fileInfo.DirectoryName, "CommandsToDeleteSelectedRegistry_" + (Files.Length+1).ToString() + ".txt"));
                        MessageBox.Show("Unable to run the script, selected registries are not deleted : " + exc.Message);

                        return;
                    }
                    // Reached only when the script ran without an exception. Rebuilding drops the
                    // rows whose keys the script removed.
                    refreshData();
                }
            }
            else
            {
                MessageBox.Show("Select atleast one Registry to Delete");
            }
        }

        //Information on key value conversion from goolge
        // https://stackoverflow.com/questions/44306971/how-to-convert-guid-to-msiexec-code-format
       // https://stackoverflow.com/questions/35133150/why-is-one-guid-inverted-compared-to-another

        // Converts a product GUID into the packed form used under HKCR\Installer\Products

        private string getMicrosoftConvertedKey(string registryKeyToInvert)
        {
            // Expects a 36-character GUID with hyphens at 8, 13, 18 and 23 and returns 32 hex
            // characters: the first three groups reversed, then each remaining byte pair swapped.
            // Example: "12345678-ABCD-EF01-2345-6789ABCDEF01" becomes "87654321" + "DCBA" + "10FE"
            // + "3254" + "7698BADCFE10".
            string invertedString = null;
	        // Reverses the first group, characters 7 down to 0: "12345678" becomes "87654321".
	        for (int index = 0; index < 8; index++)
	        {
	            invertedString += registryKeyToInvert[7 - index];
	        }
	        // Characters 9 to 12 are read from 12 back to 9, skipping the hyphen at 8: "ABCD"
	        // becomes "DCBA".
	        for (int index = 0; index < 4; index++)
	        {
	            invertedString += registryKeyToInvert[12 - index];
	        }
	        // Characters 14 to 17 are read from 17 back to 14, skipping the hyphen at 13: "EF01"
	        // becomes "10FE".
	        for (int index = 0; index < 4; index++)
	        {
	            invertedString += registryKeyToInvert[17 - index];
	        }

	        // The fourth group, characters 19 to 22, keeps its two byte pairs in order and swaps
	        // the digits within each: "2345" becomes "3254".
	        invertedString +=registryKeyToInvert[20].ToString()
	                        + registryKeyToInvert[19].ToString()
	                        + registryKeyToInvert[22].ToString()
	                        + registryKeyToInvert[21].ToString();

	        // The last group, characters 24 to 35, is read as six pairs, each written second digit
	        // first: "6789ABCDEF01" becomes "7698BADCFE10".
	        for (int index = 0; index < 6; index++)
	        {
	            invertedString += registryKeyToInvert[25 + 2 * index].ToString()
	                            + registryKeyToInvert[24 + 2 * index].ToString();
	        } 
        // The string starts as null, and the first += makes it the first character's text, so the
        // result has no leading text and no hyphens, 32 characters in all.
        return invertedString;
        }

        /// <summary>
        /// Writes VeltrixLogFile.log in the current directory, replacing any earlier one. It holds
        /// the OS line, each kept key's full path with every value, then the filtered name list.
        /// The button exists only when at least one entry was found.
        /// </summary>
        private void create_Click(object sender, EventArgs e)
        {
            string path = System.IO.Directory.GetCurrentDirectory();
            path += "\\VeltrixLogFile.log";
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
            {

                file.WriteLine("OS details : " + getArchitectureOfOS());
            
                file.WriteLine("");
                file.WriteLine("Veltrix Software installed in the system   :- "); 
                file.WriteLine("");
                // Entries are numbered from 1 in list order, matching the serial labels on the
                // form.
                int count = uninstallCypressKeyList.Count;
                for (int i = 0; i < count; i++)
                {
                    RegistryKey cypressKey = uninstallCypressKeyList[i];
                    string[] valueNames = cypressKey.GetValueNames();
                    file.WriteLine((i + 1).ToString() + " : Registry key name : " + cypressKey.ToString());
                    foreach (string valueName in valueNames)
                    {
                        // Multi-string values are joined and binary values written as hex bytes,
                        // so the log shows their contents rather than their type name.
                        object data = cypressKey.GetValue(valueName);
                        file.WriteLine(valueName + "   :   " + (data is string[] ? string.Join(", ", (string[])data) : data is byte[] ? BitConverter.ToString((byte[])data) : data.ToString()));
                    }
                    file.WriteLine("");
                    file.WriteLine("");
                    file.WriteLine("");
                }


                file.WriteLine("Software installed are : ");
                file.WriteLine("");
            
                int serialNumber = 0;
                foreach (string name in nameOfInstalledSoftware)
                {

                    // Numbered on its own, because entries flagged SystemComponent = 1 are absent
                    // here. A name's number can therefore differ from its row number above.
                    file.WriteLine((++serialNumber).ToString() + "   " + name);
                }
            }
            MessageBox.Show("File Created at : " + path);
        }
        
        /// <summary>
        /// By the time Click fires, the checkbox has already toggled, so Checked holds the new
        /// state to copy to the rows.
        /// </summary>
        private void chckBox_Click(object sender, EventArgs e)
        {
            if (chckBox.Checked)
            {
                // Runs from 0 to countNoOfSoftware inclusive, which covers every row list item.
                for (int i = 0; i <= countNoOfSoftware; i++)
                {
                    cypressSoftwareCheck[i].Checked = true;
                }
            }
            else
            {
                for (int i = 0; i <= countNoOfSoftware; i++)
                {
                    cypressSoftwareCheck[i].Checked = false;
                }
            }
        }


    }
}
