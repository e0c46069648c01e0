// Stand-in for the Windows API Code Pack's taskbar type, which no package registry here serves.
// The program only declares a property of this type and calls none of its members.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
    }
}
