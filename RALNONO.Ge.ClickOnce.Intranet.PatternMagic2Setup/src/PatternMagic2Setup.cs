/*
 * Supplies the fixed names, icon and ClickOnce deployment manifest address that the inherited
 * IntranetSetup base works from, by overriding its properties. The constructor picks the manifest
 * address once, based on whether the process runs as 32-bit or 64-bit. It then derives the display
 * name from that address, so the two always describe the same manifest.
 */
using System;
using System.Drawing;
using System.IO;
using RALNONO.Ge.ClickOnce.Intranet.Setup;

namespace RALNONO.Ge.ClickOnce.Intranet.PatternMagic2Setup
{
    class PatternMagic2Setup : IntranetSetup
    {
        private const string InstallUri32 = @"http://clickonce.example/Home/Application/PatternMagic2/PatternMagic II.application";
        private const string InstallUri64 = @"http://clickonce.example/Home/Application/PatternMagic2/PatternMagic II(x64).application";

        protected override string ApplicationName
        {
            get
            {
                return "PatternMagic II";
            }
        }

        /// <summary>
        /// Set in the constructor from the manifest file name; for example, a 64-bit process gets
        /// "PatternMagic II(x64)".
        /// </summary>
        protected override string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        protected override Icon Icon
        {
            get
            {
                return RALNONO.Ge.ClickOnce.Intranet.PatternMagic2Setup.Properties.Resources.Pattern;
            }
        }

        protected override string InstallUri
        {
            get
            {
                return this.installUri;
            }
        }

        protected override string SetupName
        {
            get
            {
                return "PatternMagic II Setup";
            }
        }

        private string applicationName = string.Empty;

        private string displayName = string.Empty;

        private string installUri = string.Empty;

        public PatternMagic2Setup()
            : base()
        {
            // IntPtr.Size reflects the running process rather than the operating system, so a
            // 32-bit process on 64-bit Windows still gets the 32-bit manifest.
            if (IntPtr.Size == 4) // 4 bytes == 32 bits
            {
                this.installUri = InstallUri32;
            }
            else
            { // 8 bytes == 64 bits
                this.installUri = InstallUri64;
            }

            // The URI is treated as a path: the text after the last slash is kept and
            // ".application" is dropped.
            this.displayName = Path.GetFileNameWithoutExtension(this.installUri);
        }
    }
}
