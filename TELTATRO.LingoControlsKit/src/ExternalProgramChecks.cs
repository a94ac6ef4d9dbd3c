namespace TELTATRO.LingoControlsKit
{
  using System;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.LingoProjectKit;
  using TELTATRO.Stubs;

  /// <summary>
  /// Checks a dialog makes before it needs an outside program to convert a file: when the file
  /// needs it and the program is not installed, the user is told and the check reports true.
  /// </summary>
  public static class ExternalProgramChecks
  {
    public static bool LackingOffice(this Dialog dialog, IUrl url)
    {
      if (url == null || !url.HasExtensionIn(LingoProject.OfficeDocumentExtensionList) || OfficeSuite.IsInstalled)
        return false;
      dialog.UA.ReportException(string.Format("{0} can only be translated with an office suite installed, which converts it. No office suite was found.", url.Name));
      return true;
    }

    public static bool LackingFrame(this Dialog dialog, IUrl url)
    {
      if (url == null || !url.HasExtensionIn(LingoProject.FrameDocumentExtensionList) || DtpApplication.IsInstalled)
        return false;
      dialog.UA.ReportException(string.Format("{0} can only be translated with the DTP application installed, which converts it. The DTP application was not found.", url.Name));
      return true;
    }
  }
}
