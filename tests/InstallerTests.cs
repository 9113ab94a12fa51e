/*
 * Tests the installer end to end by starting the built Installer.exe under mono and checking what
 * it leaves on disk. Each test gets its own temporary folder holding copies of the binaries and
 * certificate, plus a small app. The stub tools and mono's registry keep their state as plain
 * files under that folder. The last test instead calls MetroApplication directly inside the test
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

using Installer.Common;

using Xunit;

namespace Installer.Tests
{
  /// <summary>
  /// Runs the built Installer.exe under mono in a folder of its own, with stubs/ standing in for the Windows tools.
  /// </summary>
  public class InstallerTests : IDisposable
  {
    private static readonly string binDirectory = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Walks four directories up from the output folder to reach stubs; this assumes the usual
    /// bin/&lt;configuration&gt;/&lt;framework&gt; layout under the test project.
    /// </summary>
    private static readonly string stubs        = Path.GetFullPath (Path.Combine (binDirectory, "..", "..", "..", "..", "stubs"));

    private readonly string directory;

    private readonly string content;

    private readonly string state;

    private readonly string registryKey;

    public InstallerTests ()
    {
      // The folder name ends in " app", so every path contains a space; Shell joins arguments
      // unquoted, so any path the installer hands a stub without quotes would be split. The
      // trailing "/" lets the other paths be built by plain concatenation.
      this.directory   = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName () + " app") + "/";
      this.content     = this.directory + "Content/";
      this.state       = this.directory + "state/";
      // Mono stores each registry key as a directory, with its values in values.xml; this is the
      // key that the register command writes to.
      this.registryKey = this.directory + "registry/LocalMachine/software/policies/microsoft/windows/appx/";

      Directory.CreateDirectory (this.content);
      Directory.CreateDirectory (this.directory + "Cert");

      // Only top-level files and those in Cert are copied, not deeper folders. For example,
      // binDirectory "/b/" and "/b/Cert/telerik.cer" give "Cert/telerik.cer" inside the test
      // folder.
      foreach (var file in Directory.GetFiles (binDirectory).Concat (Directory.GetFiles (Path.Combine (binDirectory, "Cert"))))
      {
        File.Copy (file, this.directory + file.Substring (binDirectory.Length).TrimStart ('/'));
      }

      File.WriteAllText (this.content + "AppxManifest.xml",
        "<Package xmlns=\"http://schemas.microsoft.com/appx/2010/manifest\">" +
        "<Identity Name=\"Sample.App\" Publisher=\"CN=Someone\" Version=\"1.0.0.0\"/>" +
        "<Properties><DisplayName>Sample App</DisplayName><PublisherDisplayName>Someone</PublisherDisplayName></Properties></Package>");
      File.WriteAllText (this.content + "app.txt", "app");
    }

    /// <summary>
    /// Deletes everything the constructor and the stubs created, including state/ and registry/.
    /// </summary>
    public void Dispose ()
    {
      Directory.Delete (this.directory, true);
    }

    private string Run (params string[] arguments)
    {
      // Runs from the test folder, so Installer.exe finds its Content and Cert folders there.
      var info                    = new ProcessStartInfo ("mono", "Installer.exe " + String.Join (" ", arguments));
      info.WorkingDirectory       = this.directory;
      info.UseShellExecute        = false;
      info.RedirectStandardOutput = true;
      // Lets mono resolve Windows-style paths, with backslashes or another letter case, against
      // the Unix file system.
      info.EnvironmentVariables["MONO_IOMAP"]         = "all";
      // Putting stubs first on PATH makes its tools win over any real ones with the same names.
      info.EnvironmentVariables["PATH"]               = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable ("PATH");
      info.EnvironmentVariables["STUB_STATE"]         = this.state;
      info.EnvironmentVariables["MONO_REGISTRY_PATH"] = this.directory + "registry";

      using (var process = Process.Start (info))
      {
        // Output is read to the end before waiting; waiting first could hang once the redirected
        // pipe's buffer fills.
        string output = process.StandardOutput.ReadToEnd ();
        process.WaitForExit ();
        return output;
      }
    }

    [Fact]
    public void NoArgumentsDeletesOldPackagesAndStampsThePublisher ()
    {
      File.WriteAllText (this.content + "Old.appx", "old");

      this.Run ();

      XNamespace ns = "http://schemas.microsoft.com/appx/2010/manifest";
      var manifest  = XDocument.Load (this.content + "AppxManifest.xml").Root;
      var identity  = manifest.Element (ns + "Identity");
      Assert.Equal ("CN=telerik.com", (string) identity.Attribute ("Publisher"));
      Assert.Equal ("Sample.App", (string) identity.Attribute ("Name"));
      Assert.Equal ("1.0.0.0", (string) identity.Attribute ("Version"));
      Assert.Equal ("telerik.com", manifest.Element (ns + "Properties").Element (ns + "PublisherDisplayName").Value);
      Assert.Equal ("Sample App", manifest.Element (ns + "Properties").Element (ns + "DisplayName").Value);
      // Old packages in Content are removed even when no command is given.
      Assert.Empty (Directory.GetFiles (this.content, "*.appx"));
    }

    [Fact]
    public void NoManifestIsLoggedAndNothingRuns ()
    {
      File.Delete (this.content + "AppxManifest.xml");

      string output = this.Run ("/make", "install");

      Assert.Contains ("No manifest defined", output);
      Assert.DoesNotContain ("makeappx", output);
      // The stubs create state/ only when they run, so its absence shows that no tool was started.
      Assert.False (Directory.Exists (this.state));
    }

    [Fact]
    public void MakePacksAndSignsTheStampedApp ()
    {
      this.Run ("/make");

      // The package name is the DisplayName with its space turned into an underscore: "Sample App"
      // becomes "Sample_App".
      string package = this.content + "Sample_App.appx";
      ZipFile.ExtractToDirectory (package, this.directory + "unpacked");
      Assert.Equal ("app", File.ReadAllText (this.directory + "unpacked/app.txt"));
      Assert.Contains ("CN=telerik.com", File.ReadAllText (this.directory + "unpacked/AppxManifest.xml"));
      Assert.True (File.Exists (package + ".sig"));
      // Without install, nothing reaches the stub's package store.
      Assert.False (Directory.Exists (this.state + "packages"));
    }

    [Fact]
    public void MakeInstallInstallsThePackage ()
    {
      this.Run ("/make", "install");

      Assert.Equal ("app", File.ReadAllText (this.state + "packages/Sample_App/app.txt"));
      Assert.Contains ("CN=telerik.com", File.ReadAllText (this.state + "packages/Sample_App/AppxManifest.xml"));
    }

    [Fact]
    public void RegisterReplacesTheCertificateAndTurnsSideLoadingOn ()
    {
      // Seeds the stub root store with a different certificate under the same name, so the test
      // can see it being replaced.
      Directory.CreateDirectory (this.state + "certs/root");
      File.WriteAllText (this.state + "certs/root/telerik.com", "older");

      this.Run ("/register");

      Assert.Equal (File.ReadAllBytes (this.directory + "Cert/telerik.cer"), File.ReadAllBytes (this.state + "certs/root/telerik.com"));
      this.AssertSideLoadingOn ();

      // Now the store has no such certificate, so -delstore fails and the new one is still added; the key
      // exists with no values, and gets them.
      File.Delete (this.state + "certs/root/telerik.com");
      File.Delete (this.registryKey + "values.xml");
      this.Run ("/register");

      Assert.True (File.Exists (this.state + "certs/root/telerik.com"));
      this.AssertSideLoadingOn ();
    }

    private void AssertSideLoadingOn ()
    {
      // Values are keyed by their name attribute; a duplicate name would make ToDictionary throw.
      var values = XDocument.Load (this.registryKey + "values.xml").Root.Elements ("value").ToDictionary (v => (string) v.Attribute ("name"), v => v.Value);
      Assert.Equal ("1", values["AllowAllTrustedApps"]);
      Assert.Equal ("1", values["AllowDeploymentInSpecialProfiles"]);
    }

    [Fact]
    public void RegisterCountsOnlyAsTheSoleArgument ()
    {
      Directory.CreateDirectory (this.state + "certs/root");
      File.WriteAllText (this.state + "certs/root/telerik.com", "older");

      // With a second argument, /register must neither touch the certificate store nor create
      // registry keys.
      this.Run ("/register", "install");

      Assert.Equal ("older", File.ReadAllText (this.state + "certs/root/telerik.com"));
      Assert.False (Directory.Exists (this.directory + "registry"));
    }

    [Fact]
    public void RegisterServiceCommandCreatesAndStartsTheService ()
    {
      // This test runs in-process, so the stub state and PATH are set on the test process itself,
      // and both changes last for the rest of the run.
      Environment.SetEnvironmentVariable ("STUB_STATE", this.state);
      Shell.IncludePath (stubs);

      MetroApplication.Register (new RegisterServiceCommand ("Gateway", this.directory));
      MetroApplication.Deploy ();

      // The stub records one line per setting given to it, ending with the state it was left in.
      Assert.Equal (new[] { "binPath=" + this.directory + "Gateway.exe", "start=auto", "state=running" }, File.ReadAllLines (this.state + "services/Gateway"));
    }
  }
}
