using System;
using System.Deployment.Application;
using System.IO;
using System.Reflection;
using System.Windows;

public static partial class Updater
{
    public static UpdateResult CheckAndInstallUpdate()
    {
        // Si l'application n'est pas déployée par ClickOnce.
        if (!ApplicationDeployment.IsNetworkDeployed)
        {
            MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916790625)));
            return UpdateResult.Cannot;
        }


        // ********************************************************************
        UpdateCheckInfo loc1 = null;
        ApplicationDeployment loc2 = null;

        try
        {
            loc2 = ApplicationDeployment.CurrentDeployment;
        }
        catch (Exception ex)
        {
            ErrorLog.LogErrorWithMessage(ex, StringResources.ResolveString(916790732), true);
            return UpdateResult.NoDeployment;
        }

        try
        {
            loc1 = loc2.CheckForDetailedUpdate();
        }
        catch (DeploymentDownloadException dde)
        {
            ErrorLog.LogErrorWithMessage(dde, StringResources.ResolveString(916787879), true);

            return UpdateResult.Failed;
        }
        catch (InvalidDeploymentException ide)
        {
            ErrorLog.LogErrorWithMessage(ide, StringResources.ResolveString(916788015), true);

            return UpdateResult.Unreachable;
        }
        catch (InvalidOperationException ioe)
        {
            ErrorLog.LogErrorWithMessage(ioe, StringResources.ResolveString(916788120), true);

            return UpdateResult.NotNetDeployed;
        }
        catch (Exception ex)
        {
            ErrorLog.LogErrorWithMessage(ex, StringResources.ResolveString(916788172), true);

            return UpdateResult.CheckFailed;
        }
        // ********************************************************************


        // ********************************************************************
        if (loc1.UpdateAvailable)
        {
            bool loc3 = true;

            if (!loc1.IsUpdateRequired)
            {
                MessageBoxResult loc4 = MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916787236)),
                    ExceptionMessages.LocalizeText(StringResources.ResolveString(916787280)), MessageBoxButton.YesNo);
                if (MessageBoxResult.Yes != loc4)
                {
                    loc3 = false;
                }
            }
            else
            {
                MessageBox.Show(ExceptionMessages.FormatArg(StringResources.ResolveString(916787275),
                                     loc1.MinimumRequiredVersion.ToString()), ExceptionMessages.LocalizeText(StringResources.ResolveString(916787280)), MessageBoxButton.OK, MessageBoxImage.Information);
            }


            // ********************************************************************
            if (loc3)
            {
                try
                {
                    loc2.Update();
                    string loc5 = GetShortcutPath();

                    if (string.IsNullOrEmpty(loc5) || !File.Exists(loc5))
                    {
                        MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916787489)));
                    }
                    else
                    {
                        MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916787551)));

                        Application.Current.Exit += delegate
                        {
                            System.Diagnostics.Process.Start(loc5);

                            return;
                        };
                    }

                    Application.Current.Shutdown();

                    return UpdateResult.Succeeded;
                }
                catch (DeploymentDownloadException dde)
                {
                    ErrorLog.LogErrorWithMessage(dde, StringResources.ResolveString(916787614), true);

                    return UpdateResult.Failed;
                }
            }
            else
            {
                return UpdateResult.Canceled;
            }
            // ********************************************************************
        }
        else
        {
            MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916788758)));

            return UpdateResult.Good;
        }
        // ********************************************************************
    }

    public static string GetCurrentVersion()
    {
        try
        {
            return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
        }
        catch (Exception ex)
        {
            ErrorLog.LogError(ex, null);
            return string.Empty;
        }
    }

    public static bool IsClickOnceDeployed()
    {
        // Si l'application n'est pas déployée par ClickOnce.
        if (!ApplicationDeployment.IsNetworkDeployed)
        {
            return false;
        }


        try
        {
            var loc1 = ApplicationDeployment.CurrentDeployment;
        }
        catch
        {
            return false;
        }

        return true;
    }

    public static string GetShortcutPath()
    {
        string loc1 = string.Empty;
        string loc2 = string.Empty;

        // ********************************************************************
        object[] loc4 = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
        if (loc4.Length == 0)
        {
            return null;
        }

        var loc5 = (AssemblyCompanyAttribute)loc4[0];
        loc1 = loc5.Company;
        // ********************************************************************


        // ********************************************************************
        loc4 = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
        if (loc4.Length == 0)
        {
            return null;
        }

        var loc6 = (AssemblyProductAttribute)loc4[0];
        loc2 = loc6.Product;
        // ********************************************************************


        string loc7 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), loc1, loc2, Path.GetFileName(FileSystemHelper.executablePath).Replace(StringResources.ResolveString(916789290), StringResources.ResolveString(916789265)));


        return loc7;
    }
}
