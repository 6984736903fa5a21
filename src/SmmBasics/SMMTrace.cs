/*
 * Lazily created, process-wide trace object that opens a timestamped log file under the
 * application data directory and closes it when the Windows Forms application exits.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace Ellemex.Framework.SmmBasics
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SMM")]
  public class SMMTrace
  {
    private const string SMMLogFile = "SMMLog";
    private TextWriter writer;
    private static SMMTrace instance;

    /// <summary>
    /// The first access registers the exit handler and then creates the instance, so the handler
    /// sees the writer that the constructor opened.
    /// </summary>
    public static SMMTrace Instance
    {
      get
      {
        if (SMMTrace.instance == null)
        {
          System.Windows.Forms.Application.ApplicationExit += new EventHandler(SMMTrace.Application_ApplicationExit);
          SMMTrace.instance = new SMMTrace();
        }
        return SMMTrace.instance;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private static void Application_ApplicationExit(object sender, EventArgs e)
    {
      // The writer is null when the constructor failed to open the file, so there is nothing to
      // close.
      if (SMMTrace.instance == null || SMMTrace.instance.writer == null)
        return;
      try
      {
        SMMTrace.instance.writer.Close();
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.StackTrace);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public SMMTrace()
    {
      try
      {
        // Creates the SMMLog folder if needed, then opens a new file named from the local time to
        // the second; FileMode.Append also creates a file that does not exist.
        string path = Path.Combine(DefaultSettings.BaseDirectoryForAppData, SMMTrace.SMMLogFile);
        if (!Directory.Exists(path))
          Directory.CreateDirectory(path);
        string logFile = Path.Combine(path, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.CurrentCulture) + ".log");
        this.writer = new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write));
      }
      catch (Exception ex)
      {
        // Errors are only traced here, so a missing log directory never prevents the instance from
        // being created.
        System.Diagnostics.Trace.TraceError(ex.StackTrace);
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "message")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public void TraceInformation(string message)
    {
    }
  }
}
