// Stand-in for the COM contracts of the data generation service (Devart.DbForge.Wcf), declared
// as COM interfaces so that casting the activated object asks it through QueryInterface.
using System.Runtime.InteropServices;

namespace Devart.DbForge.Wcf
{
    [ComImport]
    [Guid("6F1C2B7E-3D4A-4E8B-9C5D-2A7E1F0B3C64")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDbForgeService
    {
    }

    [ComImport]
    [Guid("9A4E6C1D-7B2F-4D3E-8F6A-5C0B9E2D1A73")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDataGenerationFeature
    {
        void GenerateData([MarshalAs(UnmanagedType.LPWStr)] string connectionString, [MarshalAs(UnmanagedType.LPWStr)] string databaseName);
    }
}
