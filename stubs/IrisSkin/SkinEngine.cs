// Stand-in for Sunisoft.IrisSkin, a commercial skinning library that no registry serves and that
// draws through Win32 hooks. This SkinEngine only holds its settings and draws nothing: the form
// keeps the plain WinForms look. No .ssk skin file is read.
using System.ComponentModel;

namespace Sunisoft.IrisSkin
{
    public class SkinEngine : Component
    {
        public SkinEngine(Component component)
        {
        }

        public string SkinFile { get; set; }

        public string SerialNumber { get; set; }
    }
}
