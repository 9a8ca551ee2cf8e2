using System;

namespace winbioclasses
{
    /// <summary>
    /// Success codes that Winbio calls return.
    /// </summary>
    static class WinBioConstants
    {
        public const uint S_OK = 0;
        public const uint ERROR_SUCCESS = 0;
    }
}
