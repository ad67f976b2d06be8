/*
 * Lists the SSMS releases the code recognizes, with None as the zero default.
 */
namespace Devart.DbForge.SqlServer.AddIn{
    public enum MSSMSVersion{
        None,
        SSMS2005,
        SSMS2005SP1,
        SSMS2005SP2,
        SSMS2008,
        SSMS2008R2,
        SSMS2012,
        SSMS2014
    }
}
