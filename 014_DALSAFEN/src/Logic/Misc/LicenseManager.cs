/*
 * Finds, verifies and exposes the user's license file. Initialize creates the shared
 * invalid-license marker and the bindable CurrentLicense, then loads it. GetLicense looks for
 * exactly one license_*.lcs file and checks its XML signature against the embedded public key. It
 * rejects blocked or expired licenses and returns either a new LicenseInformation or the marker.
 * RegisterLicense and DeleteLicense change the file on disk, then reload and re-check, so
 * CurrentLicense reflects the last GetLicense result; validity is tested by reference against the
 * marker, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using LogFramework;
using UACHelperProcess;
using Utilities;
using DALSAFEN.Logic.Communication;
using DALSAFEN.Properties;
using DirectoryHelper = Utilities.FileSystem;

namespace DALSAFEN.Logic.Misc
{
  [Obfuscation(Feature = "virtualization", Exclude = false)]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal static class LicenseManager
  {
    /// <summary>
    /// Holds MD5 hashes, in the format the file-system helper produces, of license emails that are
    /// refused even when the signature is valid; GetLicense hashes the trimmed Email element and
    /// looks for an exact string match here.
    /// </summary>
    private static readonly List<string> BlockedLicenseEmails = new List<string>
    {
      "E8-1A-DC-DB-A6-D6-0E-E5-7F-5E-34-69-7E-58-DB-B5"
    };

    /// <summary>
    /// Single shared marker for "no valid license". Every check compares against this instance by
    /// reference, so a separate LicenseInformation with the same texts would count as licensed.
    /// </summary>
    private static LicenseInformation InvalidLicense;
    public static LicenseProxy CurrentLicense { get; private set; }

    internal static void Initialize()
    {
      InvalidLicense = new LicenseInformation("Not licensed", "Not licensed", "Not licensed", "Not licensed", "", null);
      // The proxy is created once and only its License property changes afterwards, so bindings to
      // CurrentLicense stay attached and receive change notifications.
      CurrentLicense = new LicenseProxy();

      LoadLicense();
    }

    internal static void RegisterLicense()
    {
      var ofd = DirectoryHelper.ShowOpenFileDialog("*.lcs", "License files");
      if (!ofd.Result)
        return;

      // The file is installed through the separate helper process; without a client nothing is
      // copied and the method stops.
      var ipcClient = UACHelperIPCClient.GetIPCClient();
      if (ipcClient == null)
      {
        Logger.LogError("Registering license failed! Can't communicate with UAC Helper!");
        MessageBox.Show("Registering license failed, consider the log for more information!", "Registration failed", MessageBoxButton.OK, MessageBoxImage.Error);

        return;
      }

      UACHelperResult result = ipcClient.RegisterLicense(ofd.Path);
      if (!result.Success)
      {
        Logger.LogError("Registering license failed! Error: " + result.Message);
        MessageBox.Show("Registering license failed, consider the log for more information!", "Registration failed", MessageBoxButton.OK, MessageBoxImage.Error);

        return;
      }

      // test whether it is valid
      var lic = GetLicense();
      // A successful copy is not enough: the file must also pass every GetLicense check, and only
      // an instance other than the invalid marker counts.
      if (lic == InvalidLicense)
      {
        Logger.LogError("Registering license failed! Can't find valid license after registration.");
        MessageBox.Show("Registering license failed, consider the log for more information!", "Registration failed", MessageBoxButton.OK, MessageBoxImage.Error);

        return;
      }

      // Registration sets the activation date to today, which restarts the ValidFor period that
      // GetLicense counts from.
      Properties.Settings.Default.LicenseActivationDate = DateTime.Now.Date;
      MessageBox.Show(
        "Thanks for supporting Evbelix Ten Studio!\r\n\r\n" +
        "Important note: To remove m10 image watermarks from *existing* projects, please open the project settings and click on 'Reset M10 Image Tracker'.\r\n\r\n" +
        "This applies only to *existing* projects and has to be done only once per project.",
        "Registered DALSAFEN", MessageBoxButton.OK, MessageBoxImage.Information);

      Logger.LogSuccess("Successfully registered license!");

      // Reloading publishes the new license through the proxy; CheckLicense then shows the
      // donation dialog only if the license is still invalid.
      LoadLicense();
      CheckLicense();
    }

    internal static void DeleteLicense()
    {
      LicenseInformation lic = CurrentLicense.License;
      if (lic == null)
        return;

      // A license without a file path, such as the invalid marker whose path is empty, has nothing
      // to delete.
      if (string.IsNullOrEmpty(lic.LicensePath))
        return;

      try
      {
        File.Delete(lic.LicensePath);
      }
      catch (Exception x)
      {
        // A failed delete is only logged; the reload below then still finds the file and keeps the
        // license.
        Logger.LogWarning("Can't delete license, exception: " + x.Message);
      }

      LoadLicense();
      CheckLicense();
    }

    private static void LoadLicense()
    {
      // Assigning through the proxy raises PropertyChanged even when the result is the same
      // instance as before.
      CurrentLicense.License = GetLicense();

      if (CurrentLicense.License == InvalidLicense)
      {
        SatisfactionTracker.SatisfactionLogger.TrackLicense(false, "");
      }
    }

    private static LicenseInformation GetLicense()
    {
      try
      {
        // The documents-folder subdirectory is searched first, and the executable's folder only
        // when it holds no match. If that subdirectory does not exist, EnumerateFiles throws and
        // the outer catch returns the invalid marker.
        var licenses = Directory.EnumerateFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Virtuous Ten Studio"), "license_*.lcs").ToList();

        if (licenses.Count == 0)
        {
          Logger.LogDebug("Searching documents folder for license");
          licenses = Directory.EnumerateFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "license_*.lcs").ToList();
        }

        // Exactly one file is required; zero files or several both give the invalid marker rather
        // than picking one.
        if (licenses.Count != 1)
        {
          if (licenses.Count > 1)
          {
            Logger.LogError("Multiple license files found!");
          }

          if (licenses.Count < 1)
          {
            Logger.Log("No license file found, showing dialog");
          }

          return InvalidLicense;
        }

        var licensePath = licenses[0];
        Logger.LogDebug("License file found, path: " + licensePath);

        var cspParams = new CspParameters {KeyContainerName = "XML_DSIG_RSA_KEY"};

        var rsaKey = new RSACryptoServiceProvider(cspParams);

        rsaKey.FromXmlString(Properties.Resources.PublicKey);

        // Whitespace is kept as it is in the file because the signature covers the exact content,
        // and normalising it would make a valid signature fail.
        var xmlDoc = new XmlDocument { PreserveWhitespace = true };

        xmlDoc.Load(licensePath);

        var verified = VerifyXml(xmlDoc, rsaKey);

        if (verified)
        {
          XDocument xdoc;

          try
          {
            // The verified file is read a second time with LINQ to XML for its field values; a
            // failure here is reported as an access problem.
            xdoc = XDocument.Load(licensePath);
          }
          catch (Exception x)
          {
            Logger.LogError("Can't access license file, please try starting DALSAFEN with admin rights! Exception: " + x.Message);
            return InvalidLicense;
          }

          var elemLicense = xdoc.Element("License");
          // If an element is missing, Element returns null and the Value access throws, which the
          // outer catch turns into an invalid license.
          var licenseName = elemLicense.Element("Name").Value.Trim();
          var licenseEmail = elemLicense.Element("Email").Value.Trim();
          var licenseInfo = elemLicense.Element("Info").Value.Trim();
          // ValidUntilMax is parsed as a German-format date (day.month.year), and ValidFor as an
          // integer count of days.
          var licenseValidUntilMax = DateTime.Parse(elemLicense.Element("ValidUntilMax").Value, CultureInfo.GetCultureInfo("de-DE"));
          var licenseValidFor = Int32.Parse(elemLicense.Element("ValidFor").Value, CultureInfo.InvariantCulture);

          var md5LicenseEmail = DirectoryHelper.GetMD5Hash(licenseEmail);
          if (IsBlockedLicense(md5LicenseEmail))
          {
            Logger.LogError("You are using a blocked license, please contact license@vendor.example for further information!");
            return InvalidLicense;
          }

          var tokens = new List<string>();

          var elemDevLicense = elemLicense.Element("DevLicense");
          if (elemDevLicense != null)
          {
            // A DevLicense element grants the DevLicense token that CheckLicenseTokens reads,
            // whatever the element contains.
            tokens.Add("DevLicense");
            SatisfactionTracker.SatisfactionLogger.TrackDevLicense();
          }

          // When no activation date has been stored yet, the first signed read stores today and
          // saves it, so the ValidFor period starts then.
          if (Properties.Settings.Default.LicenseActivationDate == DateTime.MinValue)
          {
            Properties.Settings.Default.LicenseActivationDate = DateTime.Today;
            Properties.Settings.Default.Save();
          }
          // Example: a license activated 10 days ago with ValidFor 30 ends 20 days from today. It
          // is rejected once today passes either this date or ValidUntilMax.
          var licenseValidUntil = Properties.Settings.Default.LicenseActivationDate.Date + TimeSpan.FromDays(licenseValidFor);

          Logger.LogDebug("License valid until: " + licenseValidUntil.ToShortDateString());

          if (licenseValidUntilMax < DateTime.Today.Date || licenseValidUntil < DateTime.Today.Date)
          {
            Logger.LogError("License file expired!");
            return InvalidLicense;
          }

          SatisfactionTracker.SatisfactionLogger.TrackLicense(true, md5LicenseEmail);

          if (!Properties.Settings.Default.ActivatedLicenseBefore)
          {
            Properties.Settings.Default.ActivatedLicenseBefore = true;
            Properties.Settings.Default.Save();
          }

          // The displayed end is the earlier of the two limits; for example, a ValidUntilMax 5
          // days away wins over a ValidFor end 20 days away.
          var lic = new LicenseInformation(licenseName, licenseEmail, licenseInfo,
            licenseValidUntil <= licenseValidUntilMax ? licenseValidUntil.ToShortDateString() : licenseValidUntilMax.ToShortDateString(), licensePath, tokens);

          Logger.LogSuccess(string.Format("Licensed to '{0}', Email: '{1}', info: '{2}', valid until: {3}", lic.Name, lic.Email, lic.Additional, lic.ValidUntil));

          return lic;
        }

        Logger.LogError("Invalid license file!");
        return InvalidLicense;
      }
      catch (Exception x)
      {
        // Any exception along the way, such as a parse error or a missing folder, file or element,
        // ends here as the invalid marker instead of propagating.
        Logger.LogError("Error while getting license information, exception: " + x.Message);
        return InvalidLicense;
      }
    }

    private static bool IsBlockedLicense(string emailHash)
    {
      return BlockedLicenseEmails.Contains(emailHash);
    }

    // http://msdn.microsoft.com/de-de/library/ms229950.aspx
    private static bool VerifyXml(XmlDocument doc, AsymmetricAlgorithm key)
    {
      // Check arguments.
      if (doc == null)
        return false;

      if (key == null)
        return false;

      // Create a new SignedXml object and pass it
      // the XML document class.
      var signedXml = new SignedXml(doc);

      // Find the "Signature" node and create a new
      // XmlNodeList object.
      var nodeList = doc.GetElementsByTagName("Signature");

      // Fail if no signature was found.
      if (!(nodeList.Count > 0))
      {
        return false;
      }

      // More than one Signature element also fails verification rather than one being chosen.
      if (nodeList.Count >= 2)
        return false;

      // Load the signature node.
      signedXml.LoadXml((XmlElement) nodeList[0]);

      // Check the signature and return the result.
      return signedXml.CheckSignature(key);
    }

    internal static bool IsLicensed()
    {
      // True for any license other than the shared invalid marker.
      return CurrentLicense.License != InvalidLicense;
    }

    internal static void CheckLicense()
    {
      // Called after loading, registering and deleting. With waitForClose set, the caller is held
      // until the donation dialog closes.
      if (CurrentLicense.License == InvalidLicense)
      {
        ShowDonationDialog(true);
      }
    }

    internal static void CheckLicenseTokens()
    {
      // Dev mode on the workspace is switched on only when the current license carries the
      // DevLicense token.
      if (CurrentLicense.License.HasToken("DevLicense"))
      {
        Windows.MainWindow.ViewModel.MainViewModel.Instance.Workspace.IsDevModeEnabled = true;
        Logger.LogSuccess("DM enabled!");
      }
    }

    private static void ShowDonationDialog(bool waitForClose = false)
    {
      Action showDialog = () =>
        {
          Windows.StartUp.DonationPopUpWindow donationPopupWindow = new Windows.StartUp.DonationPopUpWindow();
          donationPopupWindow.ShowDialog();
        };

      // On the UI thread the modal dialog itself returns only when it is closed; queuing it to
      // that thread and waiting there would block the thread the dialog needs.
      if (waitForClose && System.Windows.Application.Current.Dispatcher.CheckAccess())
      {
        showDialog();
        return;
      }

      // Off the UI thread, or when not waiting, the dialog is queued to the UI context. The task
      // is waited on only for waitForClose, and a null or completed task leaves nothing to wait
      // for.
      var t = ThreadHelper.ExecuteInUIContext(showDialog);

      if (waitForClose && t != null && !t.IsCompleted)
        t.Wait();
    }
  }

  /// <summary>
  /// Wraps the current license so that WPF bindings are notified whenever LicenseManager assigns a
  /// new one.
  /// </summary>
  public sealed class LicenseProxy : INotifyPropertyChanged
  {
    private LicenseInformation _License;
    public LicenseInformation License
    {
      get
      {
        return _License;
      }
      set
      {
        _License = value;
        // CallerMemberName supplies "License" as the property name.
        OnPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Copying the handler to a local first keeps a subscriber that detaches between the null
      // check and the call from causing a null invocation.
      PropertyChangedEventHandler handler = PropertyChanged;

      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
