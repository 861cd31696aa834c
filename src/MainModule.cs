/*
 * Asks for a Y confirmation, then deletes one subkey of the Intune Management Extension Win32Apps
 * registry key and restarts that extension's Windows service. A subkey name with five
 * hyphen-separated parts, other than the all-zero name, is taken as the user object ID. The
 * service state after the restart decides which completion message is printed.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.ServiceProcess;

namespace IntuneAppRepair
{
    internal static class MainModule
    {
        [STAThread]
        public static void Main()
        {
            Console.WriteLine("This will reset your Intune application status installs.");
            Console.WriteLine("Only use it if you are aware of an application that has not installed.");
            Console.WriteLine("Do you wish to proceed? (Y/N)");
            ConsoleKeyInfo keypress = Console.ReadKey(true);
            // Any other key ends the program without touching the registry or the service.
            if (keypress.Key == ConsoleKey.Y)
            {
                // The key is opened writable because a subkey tree is deleted from it later. If
                // the key is missing, key is null and the empty name array leaves nothing to
                // delete.
                var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\IntuneManagementExtension\Win32Apps", true);
                string[] keyNames = key?.GetSubKeyNames() ?? new string[0];
                var UserObjectID = "";

                foreach (string keyName in keyNames)
                {
                    // A name such as a-b-c-d-e gives five parts. When several names qualify, the
                    // last one seen overwrites the earlier ones.
                    var numParts = keyName.Split('-').Count();
                    if (numParts == 5 && keyName != "00000000-0000-0000-0000-000000000000")
                    {
                        Console.WriteLine("User Object ID: " + keyName);
                        UserObjectID = keyName;
                    }
                }
                // A match here implies key was not null, so the delete below cannot dereference
                // null.
                if (UserObjectID != "")
                {
                    key.DeleteSubKeyTree(UserObjectID);


                    var service = new ServiceController("Microsoft Intune Management Extension");

                    try
                    {
                        Console.WriteLine("Stopping Microsoft Intune Management Extension Service");
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            service.Stop();
                        }
                        // Each wait allows 30 seconds. A timeout is swallowed by the catch, and
                        // the Running check below reports the outcome instead.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        Console.WriteLine("Starting Microsoft Intune Management Extension Service");
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                    }
                    if (service.Status == ServiceControllerStatus.Running)
                    {

                        Console.WriteLine("Repair attempt is completed. Please wait for Intune to re-evaluate the application installs. This may take a few minutes.");
                    }
                    else
                    {
                        Console.WriteLine("Repair attempt is completed. However, it looks as though a reboot may be required.");
                    }
                    Console.WriteLine();
                    Console.WriteLine("Press any key to continue...");
                    Console.ReadKey();

                }
            }

        }
    }
}
