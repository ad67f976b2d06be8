/*
 * Declares a COM-visible tracer that takes plain lines, info messages and exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace Devart.DbForge.SqlServer.AddIn{
    [ComVisible(true)]
    [Guid("B24C83D2-3AD3-46E3-AE0E-208AD6BFEF70")]
    public interface ISqlCompleteTracer{
        void WriteLine(string message);
        void WriteInfo(string infoMessage);
        void WriteException(Exception exception);
    }
}
