using System.Runtime.InteropServices;

namespace Ralnovex.Agent.Modules.Update.WinApi
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LuidAndAttributes
    {
        public long Luid { get; set; }

        public uint Attributes { get; set; }
    }
}
