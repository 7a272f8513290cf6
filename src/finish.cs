using System;
using System.Drawing;
using System.Windows.Forms;

namespace perfectupload
{
  //Shown while the upload thread works; closes itself a few seconds after the link is ready, or
  //shows the error when the upload fails
  class finish : Form
  {
    Label message;
    Timer timer;
    bool shown = false;

    public finish()
    {
      Text="perfectupload";
      ClientSize=new Size(420,100);
      FormBorderStyle=FormBorderStyle.FixedDialog;
      MaximizeBox=false;
      StartPosition=FormStartPosition.CenterScreen;
      TopMost=true;

      message=new Label();
      message.Dock=DockStyle.Fill;
      message.TextAlign=ContentAlignment.MiddleCenter;
      message.Text="Uploading your image...";
      Controls.Add(message);

      //watches Program.uploadcomplete and Program.uploadfailed, which the upload thread sets
      timer=new Timer();
      timer.Interval=200;
      timer.Tick+=timer_Tick;
      timer.Start();
    }

    void timer_Tick(object sender, EventArgs e)
    {
      if(shown)
      {
        timer.Stop();
        Close();
      }
      else if(Program.uploadfailed)
      {
        timer.Stop();
        MessageBox.Show("ERROR! Couldn't upload");
        Close();
      }
      else if(Program.uploadcomplete)
      {
        shown=true;
        message.Text=Program.finalUrl+"\n\nThe link was copied to the clipboard.";
        timer.Interval=3000;
      }
    }
  }
}
