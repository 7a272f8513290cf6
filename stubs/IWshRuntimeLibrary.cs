// Stand-in for the Windows Script Host object library (IWshRuntimeLibrary), a Windows COM library
// that is not there outside Windows. It holds only what perfectupload uses: the type of its WshShell field.
namespace IWshRuntimeLibrary
{
  public class WshShellClass
  {
  }
}
