/*
 * Uploads an image taken from the clipboard and puts the returned link back on the clipboard. Main
 * first pings a host, and on first run creates a folder under the user's application data folder,
 * copies the executable to the desktop and shows the Welcome form. On later runs it stages a
 * clipboard bitmap, an image path held as text, or dropped image files as one temp file, then
 * starts a worker thread that posts that file as base64 form data and reads the link from the XML
 * reply. The worker and the finish form share state only through the static fields, and temp must
 * be set before the thread starts.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
//for thread and delegates
using System.Threading;
using System.Text;
using System.IO;
using System.Xml;
using System.Web;
using System.Collections.Specialized;
using System.Net;

//for writing to APPDATA
using System.Reflection;

//for startup item
using IWshRuntimeLibrary;

namespace perfectupload
{
  static class Program
  {
    /// <summary>
    /// Set from the "original" element of the upload reply; if no such element is found it keeps
    /// its single space, and that is what gets copied to the clipboard.
    /// </summary>
    public static string finalUrl=" ";
    public static BackgroundWorker bw = new BackgroundWorker();
    
    /// <summary>
    /// Written by the worker thread once the upload ends, alongside uploadfailed, so each run sets
    /// at most one of the two.
    /// </summary>
    public static bool uploadcomplete = false;
    public static bool uploadfailed = false;
    
    /// <summary>
    /// Holds the temp folder with its trailing separator, so appending a file name gives a full
    /// path; it stays empty on the first-run branch.
    /// </summary>
    public static string temp="";
    public static finish splashForm;
    static IWshRuntimeLibrary.WshShellClass WshShell;
    [STAThread]

    static void Main()
    {
      // A failed or throwing ping ends the run before the app data folder is created, so a later
      // run still counts as the first.
      if(!isConnectionAvailable())
      {
        MessageBox.Show("Could not connect to imgur.com :( . Check your internet connection "); return;
      }

      string specialFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
      string appName=System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
      string myAppFolder =specialFolder+"\\"+appName;


      // The app data folder, named after the assembly, marks whether this is the first run; the
      // first run uploads nothing.
      if (!System.IO.Directory.Exists(myAppFolder))
      {

        System.IO.Directory.CreateDirectory(myAppFolder);
        desktop();
          Welcome welcome = new Welcome();
          Application.Run(welcome); // Show Welcome form
      }
      else
      {
        
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        temp=System.IO.Path.GetTempPath();
        Console.WriteLine(temp);
        //for image
        if(Clipboard.ContainsImage())
        {
          Image img = Clipboard.GetImage();
          // A clipboard bitmap is re-encoded as JPEG, whatever format it came in.
          img.Save(temp+"temp123.jpg",ImageFormat.Jpeg);
          
        }
        
        //for text
        if(Clipboard.ContainsText())
        {
          
          // Any text on the clipboard that is not a rooted image path ends the run, even if a
          // bitmap was already saved above; a matching path overwrites that bitmap with the file's
          // own bytes, unconverted.
          string theText = Clipboard.GetText();
          try
          {  if(System.IO.Path.IsPathRooted(theText)&&isImage(theText))
            {System.IO.File.Copy(theText, temp+"temp123.jpg",true);
            }
             
            else
            {
               MessageBox.Show("Copy some image OR an image file OR the path to an image file before running perfectupload");
              return;
            }
          }
          catch (Exception)
          {
            MessageBox.Show("Copy some image OR an image file OR the path to an image file \n before running perfectupload");
            return;
          }
        }
        //for file
        if (Clipboard.ContainsFileDropList())
        {
          StringCollection paths = Clipboard.GetFileDropList();
          // Every dropped file is copied to the same temp name, so the last image wins; any
          // non-image entry ends the run.
          foreach(String finalpath in paths)
          {if(System.IO.Path.IsPathRooted(finalpath)&&isImage(finalpath))
            {
              System.IO.File.Copy(finalpath, temp+"temp123.jpg", true);
            }
            else
            {
               MessageBox.Show("Copy some image OR an image file OR the path to an image file before running perfectupload");
              return;
            }
          }
        }
        // The worker needs an STA thread because it writes to the clipboard.
        Thread myThread= new Thread(bw_DoWork);
        myThread.SetApartmentState(ApartmentState.STA);
        try
        {
          myThread.Start();
        }
        catch (Exception)
        {
          MessageBox.Show("ERROR! Couldn't upload") ;
          return;
        }
        
        
        // The finish form's message loop runs on the main thread while the upload proceeds on the
        // worker.
        splashForm= new finish(); // Show the finish form
        Application.Run(splashForm);
        

      }
    }

    public static void desktop()
    {
      string targetPath= Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\PerfectUpload.exe";           
      // An existing desktop copy is left as is rather than overwritten.
      if(System.IO.File.Exists(targetPath))return;      
      System.IO.File.Copy( Application.ExecutablePath,targetPath);
    }
    static void bw_DoWork()
    {
      // An exception here would end the process unseen, so an upload error only sets uploadfailed,
      // which the finish form shows; the temp file goes either way, so no later run uploads it.
      try
      {
        PostToImgur(temp+"temp123.jpg", "YOUR_IMGUR_API_KEY"); //for imgur supplied with your API key
      }
      catch (Exception)
      {
        uploadfailed=true;
        return;
      }
      finally
      {
        // Runs before the catch's return as well, so the temp file is gone in both outcomes.
        System.IO.File.Delete(temp+"temp123.jpg");
      }
      uploadcomplete=true;
      // Passing true keeps the link on the clipboard after the process exits.
      Clipboard.SetDataObject(finalUrl, true);
      
    }
    private static bool isImage(string filename)
    {
      // Compares only the extension, ignoring case: "C:\a\Pic.PNG" gives ".PNG" and matches, while
      // a name with no extension gives an empty string and fails every test.
      return Path.GetExtension(filename).Equals(".jpg", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".png", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".bmp", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".gif", StringComparison.InvariantCultureIgnoreCase)
               
               || Path.GetExtension(filename).Equals(".tiff", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".dib", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".tif", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".tga", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".dds", StringComparison.InvariantCultureIgnoreCase)
               || Path.GetExtension(filename).Equals(".jfif", StringComparison.InvariantCultureIgnoreCase);
    }

    public static void PostToImgur(string imagFilePath, string IMGUR_ANONYMOUS_API_KEY)
    {

      //Load file meta-data and file-data from file
      byte[] imagBuffer;
      // The whole file is held in memory, then grows by about a third once turned into base64.
      FileStream fileStream = System.IO.File.OpenRead(imagFilePath);
      imagBuffer = new byte[fileStream.Length];
      fileStream.Read(imagBuffer, 0, imagBuffer.Length);
      fileStream.Close();

      //Format the POST data
      string requestParams =
            HttpUtility.UrlEncode("image", Encoding.UTF8)
            + "=" +
            HttpUtility.UrlEncode(Convert.ToBase64String(imagBuffer))
            + "&" +
            HttpUtility.UrlEncode("key", Encoding.UTF8)
            + "=" +
            HttpUtility.UrlEncode(IMGUR_ANONYMOUS_API_KEY, Encoding.UTF8);

      //Format the request
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("UPLOAD_URL") ?? "http://api.imgur.com/2/upload");
      request.Method = "POST";
      request.ContentType = "application/x-www-form-urlencoded" ;
      // Sends the body at once instead of first waiting for a 100-Continue reply.
      request.ServicePoint.Expect100Continue = false;
      // In milliseconds, so 500000 allows 500 seconds for the large base64 body.
      request.Timeout=500000;
      //Send the request
      StreamWriter requestwriter = new StreamWriter(request.GetRequestStream());
      // The body reads image=<base64>&key=<key>, where the base64 '+', '/' and '=' characters are
      // percent-encoded so they survive form decoding.
      requestwriter.Write(requestParams);
      requestwriter.Close();

      //Get the response
      WebResponse response = request.GetResponse();
      Stream s = response.GetResponseStream();
      StreamReader readStream = new StreamReader(s);
      string dataString = readStream.ReadToEnd();
      readStream.Close();
      response.Close();

      StringReader sr = new StringReader(dataString);
      Console.WriteLine(dataString);

      using (XmlTextReader reader = new XmlTextReader(sr))
      {
        // With no resolver the reader fetches no external DTD or entity the reply refers to.
        reader.XmlResolver = null;
        while (reader.Read())
        {
          //check the names in the XML response properly.
          if (reader.Name == "original" && reader.NodeType == XmlNodeType.Element)
          {
            // Moves from the start tag to its text node, whose value is the link.
            reader.Read();
            finalUrl = reader.Value;
            break;
          }
        }
      }

      Console.WriteLine(finalUrl);
    }//Perform an upload through Imgur's anonymous API  
    public static bool isConnectionAvailable()
    {
      System.Net.NetworkInformation.Ping myPing = new System.Net.NetworkInformation.Ping();
      try
      {
        // PING_HOST overrides the host, and the wait is 14000 ms; a name that cannot be resolved
        // throws and lands in the catch below as false.
        System.Net.NetworkInformation.PingReply reply = myPing.Send(Environment.GetEnvironmentVariable("PING_HOST") ?? "google.com", 14000);
        if (reply.Status != System.Net.NetworkInformation.IPStatus.Success)
          return false;
        else
          return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
