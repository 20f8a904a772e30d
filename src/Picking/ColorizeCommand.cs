/*
 * Runs as a Rhino command that opens the surface settings form or brings it forward. Any exception
 * is written in full to the plug-in log, shown briefly on the command line, and reported as a
 * failed command.
 */
using System;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using App.Resources;

#nullable disable
namespace App.Picking;

[Guid("2f6f6a1d-2f5a-4b7a-9c2e-6d0a6a2b7a41")]
public class ColorizeCommand : Command
{
  public override string EnglishName => StringTable2.GetText056();

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    try
    {
      SurfaceSettingsForm.ShowOrActivate();
      return Result.Success;
    }
    catch (Exception ex)
    {
      MapPlugIn.WriteLog(StringTable2.GetText057() + ex);
      RhinoApp.WriteLine(StringTable2.GetText058() + ex.Message);
      return Result.Failure;
    }
  }
}
