/*
 * Builds a fixed-size, centred dialog that tells the user about the desktop copy and how to
 * upload. Its only control besides the text is OK, which also answers Enter through AcceptButton
 * and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace perfectupload
{
  //Shown on the first run, after the copy was put on the desktop
  class Welcome : Form
  {
    public Welcome()
    {
      Text="Welcome to perfectupload";
      ClientSize=new Size(440,160);
      FormBorderStyle=FormBorderStyle.FixedDialog;
      MaximizeBox=false;
      StartPosition=FormStartPosition.CenterScreen;

      Label message=new Label();
      message.Location=new Point(15,15);
      message.Size=new Size(410,90);
      message.Text="A copy of perfectupload is now on your desktop (PerfectUpload.exe).\n\n"
        +"To upload an image, copy an image, an image file or the path of an image file, "
        +"then run PerfectUpload from your desktop. "
        +"The link to the uploaded image lands on your clipboard, ready to paste.";
      Controls.Add(message);

      Button ok=new Button();
      ok.Text="OK";
      // The 15-pixel margins around the 410-wide label fill the 440 width, and 182, which is (440
      // - 75) / 2 rounded down, centres the button.
      ok.Location=new Point(182,118);
      ok.Size=new Size(75,28);
      ok.Click+=ok_Click;
      Controls.Add(ok);
      AcceptButton=ok;
    }

    void ok_Click(object sender, EventArgs e)
    {
      Close();
    }
  }
}
