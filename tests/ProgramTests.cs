using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace perfectupload.Tests
{
  public class ProgramTests
  {
    [Fact]
    public void UploadPutsLinkToTheFileBytesInFinalUrl()
    {
      HttpListener host = ImageHost.Server.Start("http://127.0.0.1:8181/");
      string path = Path.Combine(Path.GetTempPath(), "perfectupload-test.png");
      using (Bitmap bitmap = new Bitmap(4, 3))
        bitmap.Save(path, ImageFormat.Png);
      Environment.SetEnvironmentVariable("UPLOAD_URL", "http://127.0.0.1:8181/2/upload");
      try
      {
        Program.PostToImgur(path, "test-key");
        // The download must return the exact file bytes, so finalUrl has to point at the stored
        // upload itself.
        Assert.Equal(File.ReadAllBytes(path), new WebClient().DownloadData(Program.finalUrl));
      }
      finally
      {
        Environment.SetEnvironmentVariable("UPLOAD_URL", null);
        File.Delete(path);
        host.Stop();
      }
    }

    [Fact]
    public void FailedUploadSetsUploadFailedAndRemovesTheTempFile()
    {
      // nothing listens on this port, so the upload fails
      Environment.SetEnvironmentVariable("UPLOAD_URL", "http://127.0.0.1:8182/2/upload");
      Program.temp = Path.GetTempPath();
      File.WriteAllBytes(Program.temp + "temp123.jpg", new byte[] { 1 });
      try
      {
        // bw_DoWork is private, so it is invoked by reflection as a static method with no
        // arguments.
        typeof(Program).GetMethod("bw_DoWork", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        Assert.True(Program.uploadfailed);
        Assert.False(File.Exists(Program.temp + "temp123.jpg"));
      }
      finally
      {
        Environment.SetEnvironmentVariable("UPLOAD_URL", null);
        Program.uploadfailed = false;
      }
    }

    [Fact]
    public void FirstRunCopiesProgramToDesktopOnce()
    {
      string desktop = Path.Combine(Path.GetTempPath(), "perfectupload-desktop");
      Directory.CreateDirectory(desktop);
      Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
      try
      {
        Program.desktop();
        // The second call must neither fail nor change the copy.
        Program.desktop();
        Assert.Equal(File.ReadAllBytes(Application.ExecutablePath), File.ReadAllBytes(Path.Combine(desktop, "PerfectUpload.exe")));
      }
      finally
      {
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
        Directory.Delete(desktop, true);
      }
    }

    [Theory]
    [InlineData("localhost", true)]
    [InlineData("no-such-host.invalid", false)]
    public void ConnectionCheckPingsPingHost(string pingHost, bool available)
    {
      Environment.SetEnvironmentVariable("PING_HOST", pingHost);
      try
      {
        Assert.Equal(available, Program.isConnectionAvailable());
      }
      finally
      {
        Environment.SetEnvironmentVariable("PING_HOST", null);
      }
    }
  }
}
