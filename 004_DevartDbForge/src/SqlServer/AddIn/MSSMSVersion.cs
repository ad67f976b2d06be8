namespace Devart.DbForge.SqlServer.AddIn{
    /// <summary>
    /// Declared in release order, so ordering comparisons between values stay meaningful.
    /// </summary>
    public enum MSSMSVersion{
        None,
        MSSMS2005,
        MSSMS2005SP2,
        MSSMS2008,
        MSSMS2008R2,
        MSSMS2012,
        MSSMS2014
    }
}
