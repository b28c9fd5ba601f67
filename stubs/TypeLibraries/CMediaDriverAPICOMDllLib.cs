// Stand-in for the type library of the USB audio driver's API (CMediaDriverAPICOMDllLib), the COM
// server that reads and sets the hardware gain of a KS filter. It does not run here: this one
// keeps the gain it is told per filter path, for the life of the process; a filter never set
// reads 0 dB.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CMediaDriverAPICOMDllLib
{
    public interface ICMediaDriverAPICOM
    {
        void GetHardwareGainDB(string strFilterPath, out int nGainDB);
        void SetHardwareGainDB(string strFilterPath, int nGainDB);
    }

    [ComImport, Guid("d0b5ddfa-74ca-4dc5-a00c-c92142cdb7f3"), CoClass(typeof(CMediaDriverAPICOMClass))]
    public interface CMediaDriverAPICOM : ICMediaDriverAPICOM
    {
    }

    public class CMediaDriverAPICOMClass : CMediaDriverAPICOM
    {
        // Static, as the gain is the hardware's and not one object's.
        static readonly Dictionary<string, int> s_GainsDB = new Dictionary<string, int>();

        public void GetHardwareGainDB(string strFilterPath, out int nGainDB)
        {
            s_GainsDB.TryGetValue(strFilterPath, out nGainDB);
        }

        public void SetHardwareGainDB(string strFilterPath, int nGainDB)
        {
            s_GainsDB[strFilterPath] = nGainDB;
        }
    }
}
