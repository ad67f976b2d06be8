/*
 * Builds this product's display names, links and images from the assembly's ProductInfoAttribute
 * and its embedded resources, and serves them through IProductInfo.GetString and GetImage. It also
 * runs a trial-licence check through ILaysenseInfo. DefineLaysensePaths fills the static
 * licenseState array with the licence identity and the licence file path.
 * CheckLicensingFileInternal reads that file, finds a stored time stamp and caches a packed status
 * in licenseState[0]. CheckLaysenseLicense shows that status in a dialog or on the console and
 * stops the host when the low 16 bits are zero. A small formatter at the end renders the days-left
 * text from the same two packed values.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.IO;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using TrialNotice;

namespace Licensing
{
    // Base class with product-related information
    internal class LicensedProductInfo : IProductInfo, ILaysenseInfo
    {
        /// <summary>
        /// State shared by every instance, in four slots: [0] the packed status (boxed int, 0 until
        /// computed), [1] product GUID, [2] sub-product GUID, [3] licence file path. Because it is
        /// static and filled only once, the first instance to fill it fixes these values for all
        /// instances.
        /// </summary>
        private static object[] licenseState;
        // Marks licenseState for LicenseGuard, which finds the state beside a static uint of this value.
        private static uint licenseStateMarker = 1235u + 4058173169u;

        /// <summary>
        /// Returned for ProductEdition and matched by ProductEditionWord; the constructor sets it
        /// to empty and subclasses may set it.
        /// </summary>
        protected string Edition;

        #region RestrictionMessage
        /// <summary>
        /// Returned for ProductUsageRestriction; nothing in this class sets it to anything but
        /// empty.
        /// </summary>
        private string productUsageRestriction = string.Empty;
        #endregion

        private string websiteUrl;
        private string supportEmail;
        private string supportContactUrl;
        private string purchaseUrl;
        private string helpUrl;
        private string copyrightNotice;
        private string trademarkNotice;
        private string productFamily;
        private string productCode;
        private string sourceLabel;
        private string productDescription;
        private string productLineName;
        private string shortProductName;
        private string restrictionDetail;
        private string eulaText;
        private string configFolderName;
        private Version version;
        private Icon icon;
        private Guid productGuid;
        private Guid subProductGuid;
        private string productDisplayName;
        private string lockedFeatureText;
        private string activationHint;
        private string lockedFeaturesRestrictionMessage;
        private string registryKey;
        private string fullProductName;
        private string productName;
        private string buildTitle;
        private string companyTitle;
        private string imageResourceName;
        private string iconResourceName;
        private string aboutImageName;
        /// <summary>
        /// Appended to a fixed four-character prefix to form the licence file name in
        /// DefineLaysensePaths; empty until SetLicenseIdentity is called.
        /// </summary>
        private string licenseFileName = string.Empty;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static LicensedProductInfo()
        {
            // Slot 0 starts as boxed 0, which CheckLicensingFileInternal reads as "status not yet
            // computed".
            licenseState = new object[4];
            licenseState[0] = 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LicensedProductInfo()
        {
            // Resource names are set before anything else, because GetDefaultIcon and GetImage
            // match resources by these suffixes.
            ImageResourceName = "App.png";
            IconResourceName = "App.ico";
            SetAboutImageName("About.jpg");

            Assembly thisExe = Assembly.GetExecutingAssembly();
            // The assembly must carry ProductInfoAttribute; if it does not, pv is null and the
            // next line throws NullReferenceException.
            ProductInfoAttribute pv = Attribute.GetCustomAttribute(thisExe, typeof(ProductInfoAttribute)) as ProductInfoAttribute;
            SetProductName(pv.ProductName);

            // Full name is product name, then edition, then prefix, each joined by a space and
            // skipped when empty. For example, "Studio", "Pro" and "X" give "Studio Pro X", and
            // with no edition the result is "Studio X".
            StringBuilder sb = new StringBuilder(GetProductName());
            if (!string.IsNullOrEmpty(pv.ProductEdition))
                sb.Append(" ").Append(pv.ProductEdition);
            if (!string.IsNullOrEmpty(pv.ProductPrefix))
                sb.Append(" ").Append(pv.ProductPrefix);
            SetFullProductName(sb.ToString());

            // The builder is reused: setting Length to 0 clears it before each title is built.
            sb.Length = 0;
            sb.Append(GetProductName());
            if (!string.IsNullOrEmpty(pv.BuildType))
                sb.Append(" ").Append(pv.BuildType);
            if (!string.IsNullOrEmpty(pv.ProductPrefix))
                sb.Append(" ").Append(pv.ProductPrefix);
            // Build title uses BuildType in place of the edition, e.g. "Studio Beta X"; GetString
            // returns it for PersonalNameKey.
            SetBuildTitle(sb.ToString());

            sb.Length = 0;
            sb.Append(pv.CompanyName).Append(" ").Append(GetProductName());
            if (!string.IsNullOrEmpty(pv.BuildType))
                sb.Append(" ").Append(pv.BuildType);
            if (!string.IsNullOrEmpty(pv.ProductPrefix))
                sb.Append(" ").Append(pv.ProductPrefix);
            // Company title adds the company name in front, e.g. "Acme Studio Beta X"; GetString
            // returns it for OrganizationNameKey.
            SetCompanyTitle(sb.ToString());

            sb.Length = 0;
            sb.Append(pv.CompanyName).Append(" ").Append(pv.ConfigFolderName);
            // The registry key is company name plus config folder name, e.g. "Acme StudioCfg", and
            // is returned for ProductRegistryKey.
            registryKey = sb.ToString();
            configFolderName = pv.ConfigFolderName;

            // Assign version from the assembly
            version = thisExe.GetName().Version;

            // Assign default values
            productUsageRestriction = string.Empty;
            // Edition starts empty, so ProductEditionWord falls to its default branch unless a
            // subclass sets it.
            Edition = string.Empty;
            // SetSupportEmail also derives the "mailto:" contact link, so both SupportEmail and
            // SupportContactUrl have values by default.
            SetSupportEmail("support@fenravia.example");
        }

        // Create a default icon for the product
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected Icon GetDefaultIcon()
        {
            // Returns the first manifest resource whose name ends with IconResourceName and has a
            // stream. Ending-match lets "App.ico" find a resource under any namespace prefix.
            // Returns null when nothing matches.
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (string sname in names)
            {
                if (sname.EndsWith(IconResourceName))
                {
                    Stream mStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sname);
                    if (mStream != null)
                        return new Icon(mStream);
                }
            }

            return null;
        }

        #region ProductInfoString accessors
        // Main accessors to ProductInfo functionality
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string GetFullProductName()
        {
            return fullProductName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetFullProductName(string value)
        {
            fullProductName = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string GetProductName()
        {
            return productName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetProductName(string value)
        {
            productName = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string GetBuildTitle()
        {
            return this.buildTitle;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetBuildTitle(string value)
        {
            this.buildTitle = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string GetCompanyTitle()
        {
            return this.companyTitle;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetCompanyTitle(string value)
        {
            this.companyTitle = value;
        }

        /// <summary>
        /// Suffix of the embedded image returned for ProductImage.ProductImage.
        /// </summary>
        protected string ImageResourceName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return imageResourceName; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { imageResourceName = value; }
        }

        /// <summary>
        /// Suffix of the embedded icon resource that GetDefaultIcon looks for.
        /// </summary>
        protected string IconResourceName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return iconResourceName; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { iconResourceName = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string GetAboutImageName()
        {
            return aboutImageName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void SetAboutImageName(string value)
        {
            aboutImageName = value;
        }

        // Version of the product
        protected void SetProductVersion(Version value)
        {
            version = value;
        }

        // Strings that form corresponding links
        protected void SetWebsiteUrl(string value)
        {
            if (value.StartsWith("http://"))
                this.websiteUrl = value;
            else
                this.websiteUrl = "http://" + value;
        }

        protected void SetSupportEmail(string value)
        {
            // Keeps the plain address and a "mailto:" form in step; call this method rather than
            // setting either field alone.
            supportEmail = value;
            supportContactUrl = "mailto:" + value;
        }

        protected void SetPurchaseUrl(string value)
        {
            if (value.StartsWith("http://"))
                this.purchaseUrl = value;
            else
                this.purchaseUrl = "http://" + value;
        }

        protected void SetHelpUrl(string value)
        {
            if (value.StartsWith("http://"))
                this.helpUrl = value;
            else
                this.helpUrl = "http://" + value;
        }

        protected void SetCopyrightNotice(string value)
        {
            this.copyrightNotice = value;
        }

        protected void SetTrademarkNotice(string value)
        {
            this.trademarkNotice = value;
        }

        protected void SetProductFamily(string value)
        {
            this.productFamily = value;
        }

        protected void SetProductCode(string value)
        {
            this.productCode = value;
        }

        protected void SetSourceLabel(string value)
        {
            this.sourceLabel = value;
        }

        protected void SetProductDescription(string value)
        {
            this.productDescription = value;
        }

        protected void SetProductLineName(string value)
        {
            this.productLineName = value;
        }

        protected void SetShortProductName(string value)
        {
            this.shortProductName = value;
        }

        protected void SetEulaText(string value)
        {
            this.eulaText = value;
        }

        protected void SetProductDisplayName(string value)
        {
            this.productDisplayName = value;
        }

        protected void SetLockedFeatureText(string value)
        {
            this.lockedFeatureText = value;
        }

        protected void SetActivationHint(string value)
        {
            this.activationHint = value;
        }

        [System.Obsolete("Use SetLockedFeaturesRestrictionMessage")]
        protected void SetRestrictionMessage(string message)
        {
            // Forwards to SetLockedFeaturesRestrictionMessage, so both setters fill the field
            // returned for RestrictionMessage.
            SetLockedFeaturesRestrictionMessage(message);
        }

        protected void SetLockedFeaturesRestrictionMessage(string message)
        {
            lockedFeaturesRestrictionMessage = message;
        }

        #endregion

        #region ILaysenseInfo members

        /// <summary>
        /// Stores the GUIDs and file name, then calls DefineLaysensePaths. That call copies them
        /// into licenseState only if no path is cached yet, so a later call does not change an
        /// already defined path.
        /// </summary>
        protected void SetLicenseIdentity(Guid productGuid, Guid softwareGuid, string laysenseFile)
        {
            this.productGuid = productGuid;
            this.subProductGuid = softwareGuid;

            this.licenseFileName = laysenseFile;
            DefineLaysensePaths();
        }

        protected void SetRestrictionDetail(string value)
        {
            this.restrictionDetail = value;
        }
        #endregion

        #region IProductInfo Members
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetProductInfoString(ProductInfoString infoString)
        {
            // Maps each key to a fixed string, a derived title or a stored field. Keys not listed
            // return empty, and fields never set return null, which GetString turns into empty.
            switch (infoString)
            {
                case ProductInfoString.CompanyName:
                    return "Devart";
                case ProductInfoString.HomeUrl:
                    return "www.devart.example";
                case ProductInfoString.ProductName:
                    return GetFullProductName();
                case ProductInfoString.ProductBaseName:
                    return GetProductName();
                case ProductInfoString.PersonalNameKey:
                    return GetBuildTitle();
                case ProductInfoString.OrganizationNameKey:
                    return GetCompanyTitle();
                case ProductInfoString.ProductEdition:
                    return Edition;
                case ProductInfoString.WebsiteUrl:
                    return this.websiteUrl;
                case ProductInfoString.SupportEmail:
                    return this.supportEmail;
                case ProductInfoString.SupportContactUrl:
                    return this.supportContactUrl;
                case ProductInfoString.PurchaseUrl:
                    return this.purchaseUrl;
                case ProductInfoString.HelpUrl:
                    return this.helpUrl;
                case ProductInfoString.Copyright:
                    return this.copyrightNotice;
                case ProductInfoString.Trademarks:
                    return this.trademarkNotice;
                case ProductInfoString.ProductFamily:
                    return this.productFamily;
                case ProductInfoString.ProductCode:
                    return this.productCode;
                case ProductInfoString.ProductDescription:
                    return this.productDescription;
                case ProductInfoString.ProductLineName:
                    return this.productLineName;
                case ProductInfoString.ShortProductName:
                    return this.shortProductName;
                case ProductInfoString.SourceLabel:
                    return this.sourceLabel;
                case ProductInfoString.EulaText:
                    return this.eulaText;
                case ProductInfoString.ConfigFolderName:
                    return configFolderName;
                case ProductInfoString.ProductDisplayName:
                    return this.productDisplayName;
                case ProductInfoString.ProductRegistryKey:
                    return this.registryKey;
                case ProductInfoString.ProductEditionWord:
                    // Only the four listed editions map to themselves; any other value, including
                    // the default empty edition, gives the default word.
                    switch (Edition)
                    {
                        case "Express"        : return "Express";
                        case "Professional"   : return "Professional";
                        case "Standard"       : return "Standard";
                        case "Enterprise"     : return "Enterprise";
                        default               : return "Russian";
                    }
                case ProductInfoString.LockedFeatureText:
                    return this.lockedFeatureText;
                case ProductInfoString.ActivationHint:
                    return this.activationHint;
                case ProductInfoString.RestrictionMessage:
                    return this.lockedFeaturesRestrictionMessage;
                case ProductInfoString.ProductUsageRestriction:
                    return productUsageRestriction;
                case ProductInfoString.RestrictionDetail:
                    return this.restrictionDetail;
            }
            return string.Empty;
        }

        public BuildType BuildType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return BuildType.Release; }
        }

        public Icon Icon
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The icon is cached after the first successful load; when no resource matches,
                // null is returned and the lookup runs again on the next access.
                if (icon == null)
                {
                    icon = GetDefaultIcon();
                }

                return icon;
            }
        }

        public Version Version
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return version; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Image GetBitmap(string imageName)
        {
            // A null or empty name returns null without touching the assembly's resources.
            if (string.IsNullOrEmpty(imageName))
                return null;

            // Looks up resources in the runtime type's assembly, which for a subclass may differ
            // from the assembly GetDefaultIcon searches.
            return MiscUtils.GetBitmap(this.GetType().Assembly, imageName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Image GetImage(ProductImage imageType)
        {
            // Only the product image and the splash image are supported; any other kind gives
            // null.
            switch (imageType)
            {
                case ProductImage.ProductImage:
                    return GetBitmap(ImageResourceName);
                case ProductImage.SplashApplicationImage:
                    return GetBitmap(GetAboutImageName());
            }

            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual string GetString(ProductInfoString stringValue)
        {
            // Null from an unset field becomes empty, so callers never get null from GetString.
            return GetProductInfoString(stringValue) ?? string.Empty;
        }
        #endregion

        #region Version check methods
        /// <summary>
        /// Returns build modifier string (alpha, beta)
        /// </summary>
        /// <param name="prefixed">True - prefix string with a space. False - no prefix</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string BuildTypeSuffix(BuildType buildType, bool prefixed)
        {
            // Only Alpha and Beta give text; for example, Beta with prefixed true gives " Beta",
            // while Release gives "" whether prefixed or not.
            string build = string.Empty;

            switch (buildType)
            {
                case BuildType.Alpha:
                    build = "Alpha";
                    break;
                case BuildType.Beta:
                    build = "Beta";
                    break;
            }

            if (prefixed && (build.Length > 0))
                build = " " + build;

            return build;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string SeparatorFor(bool edition)
        {
            string result = string.Empty;
            if (edition && (result.Length > 0))
                result += "/";

            return result;
        }
        #endregion

        #region ILaysenseInfo Members
        /// <summary>
        /// Структура - IDE, 2 байта - оставшиеся дни.
        /// </summary>
        public int LaysenseStatus
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The path must be defined first, because CheckLicensingFileInternal reads it from
                // licenseState[3].
                DefineLaysensePaths();
                return CheckLicensingFileInternal();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ValidateLaysense(int parameter)
        {
            // A negative parameter means no dialog except where ValidateLaysenseInternal replaces
            // it with 14.
            ValidateLaysenseInternal(parameter);
        }
        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int CheckLicensingFileInternal()
        {
            byte[] data = null;
            string licPath = null;

            try
            {
                // ReadAllBytes on a null path throws ArgumentNullException, which is an
                // ArgumentException and is caught below, leaving data null.
                licPath = (string)licenseState[3];
                data = File.ReadAllBytes(licPath);
            }
            catch (Exception ex)
            {
                // The listed file and path errors count as a failed read and leave data null; any
                // other exception is rethrown to the caller.
                if (ex is ArgumentException || ex is NotSupportedException || ex is FileNotFoundException
                    || ex is IOException || ex is System.Security.SecurityException || ex is DirectoryNotFoundException
                    || ex is UnauthorizedAccessException || ex is PathTooLongException || ex is ArgumentOutOfRangeException)
                {
                    // Treat exceptions just as the validation fails
                }
                else
                    throw;
            }

            bool recreate = false;
            // The licence data begins at offset 4; the first four bytes are not read as part of
            // the stamp.
            int startPos = 4;
            // Runs only while the cached status is 0, so after the first success later calls skip
            // the scan and just return the cached value.
            while ((int)licenseState[0] == 0)
            {
                if ((null != data) && (startPos < (data.Length - 8)))
                {
                    // Combines the four bytes at startPos into the start value for the running XOR
                    // below; startPos ends four bytes further on.
                    long length = data[startPos++] + data[startPos++] << 8 + data[startPos++] << 16 + data[startPos++] << 24;

                    // Scans every 8-byte window from offset 4, skipping windows within 8 bytes of
                    // startPos. Each window is read as a little-endian 64-bit tick count and XORed
                    // into length.
                    for (int i = 4; i < (data.Length - 8); ++i)
                    {
                        if ((i + 8 < startPos) || (i > startPos + 8))
                        {
                            long stamp = (data[i] + ((long)data[i + 1] << 8) + ((long)data[i + 2] << 16) + ((long)data[i + 3] << 24)
                                                + ((long)data[i + 4] << 32) + ((long)data[i + 5] << 40) + ((long)data[i + 6] << 48) + ((long)data[i + 7] << 56));
                            length ^= stamp;

                            // Calculating hash code from ticks
                            if (stamp.ToString().GetHashCode() == length)
                            {
                                DateTime now = DateTime.Now;
                                now = now.ToUniversalTime();
                                // Elapsed time is the current UTC ticks minus the stored ticks.
                                // For example, a stamp written 3 days and 7 minutes ago gives Days
                                // 3 and Minutes 7.
                                TimeSpan diff = new TimeSpan(now.Ticks - stamp);
                                // Packs whole elapsed days into the low 16 bits and 0x1E into the
                                // high 16 bits. For example, 3 days gives 0x1E0003;
                                // CheckLaysenseLicense and ProcessInPdPackage split it at bit 16.
                                licenseState[0] = diff.Days | 0x1E0000;
                                // Uses the minutes component of the elapsed time (0–59), not total
                                // minutes; 7 gives true and the file is rewritten below.
                                recreate = (diff.Minutes >= 5);
                                break;
                            }
                        }
                    }
                }
            }

            if (recreate)
            {
                Random rnd = new Random();
                // Fresh random filler of 700 to 899 bytes, since Random.Next excludes its upper
                // bound.
                data = new byte[rnd.Next(700, 900)];
                for (int i = 0; i < data.Length; ++i)
                {
                    data[i] = (byte)(rnd.Next(0, 256));
                }

                DateTime now = DateTime.Now;
                now = now.ToUniversalTime();
                long ticks = now.Ticks;
                // Stores ticks XOR their decimal-text hash code at startPos, and the hash itself
                // nearby. This is the pairing the scan above tests for.
                int hash = ticks.ToString().GetHashCode();
                ticks ^= hash;
                // Keeps the 8-byte stamp inside the buffer: the highest start is Length - 9.
                startPos = rnd.Next(4, data.Length - 8);
                data[startPos] = ((byte)((ticks) & 0xFF));
                data[startPos + 1] = ((byte)((ticks >> 8) & 0xFF));
                data[startPos + 2] = ((byte)((ticks >> 16) & 0xFF));
                data[startPos + 3] = ((byte)((ticks >> 24) & 0xFF));
                data[startPos + 4] = ((byte)((ticks >> 32) & 0xFF));
                data[startPos + 5] = ((byte)((ticks >> 40) & 0xFF));
                data[startPos + 6] = ((byte)((ticks >> 48) & 0xFF));
                data[startPos + 7] = ((byte)((ticks >> 56) & 0xFF));

                int pos = 0;
                do
                {
                    // Picks a place for the 4-byte hash; the upper bound Length - 5 keeps all four
                    // bytes inside the buffer.
                    pos = rnd.Next(4, data.Length - 4);
                }
                while ((pos + 4 < startPos) || (pos > startPos + 4));

                data[pos] = ((byte)((hash) & 0xFF));
                data[pos + 1] = ((byte)((hash >> 8) & 0xFF));
                data[pos + 2] = ((byte)((hash >> 16) & 0xFF));
                data[pos + 3] = ((byte)((hash >> 24) & 0xFF));

                // Read-only is cleared first so the write below can replace the file.
                FileUtils.ClearReadOnlyAttribute(licPath);

                // Writing the current time as the new stamp means the next fresh read measures
                // elapsed time from now.
                File.WriteAllBytes(licPath, data);
            }

            return (int)licenseState[0];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DefineLaysensePaths()
        {
            // Fills the shared slots only once, so later instances and later identity changes
            // reuse the first path and GUIDs.
            if (licenseState[3] == null)
            {
                char c1 = 'd';
                char c2 = 'a';
                char c3 = 't';

                licenseState[1] = productGuid;
                licenseState[2] = subProductGuid;

                // Path is the common application-data folder, then company name, then config
                // folder name. The file name is the characters c1, c2, c3, c2 followed by
                // licenseFileName.
                string licPath =
                    Path.Combine(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            Path.Combine(
                                GetString(ProductInfoString.CompanyName),
                                GetString(ProductInfoString.ConfigFolderName))),
                        string.Format(
                            "{0}{1}{2}{3}{4}",
                            c1, c2, c3, c2, this.licenseFileName));

                licenseState[3] = licPath;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateLaysenseInternal(int parameter)
        {
            DefineLaysensePaths();
            // Outside MonoDevelop a negative value becomes 14, so a dialog or console message is
            // always shown there. Under MonoDevelop a negative value is kept and no message is
            // shown.
            parameter = (parameter < 0) && (ServiceManager.Shell.IdeType != IdeType.MonoDevelop) ? 14 : parameter;

            CheckLaysenseLicense(parameter);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CheckLaysenseLicense(int productType)
        {
            // Reading LaysenseStatus defines the path and may rewrite the licence file, so it runs
            // before any message is shown.
            int laysenseStatus = LaysenseStatus;
            IdeType ide = ServiceManager.Shell.IdeType;

            // A negative product type skips all user feedback but still reaches the zero-days
            // check below.
            if(0 <= productType)
            {
                if(IdeType.PDPackage == ide)
                {
                    ProcessInPdPackage(this, productType, laysenseStatus);
                }
                else
                {
                    TrialDialog.ShowTrialDialog(this, productType, laysenseStatus);
                }
            }

            // Zero in the low 16 bits stops the host. In Visual Studio the process is ended with
            // TerminateProcess; elsewhere, or if that call returns 0, OperationCanceledException
            // is thrown.
            if(0 == (laysenseStatus & UInt16.MaxValue))
            {
                if((IdeType.VisualStudio != ServiceManager.Shell.IdeType) || (0 == Devart.Common.UnsafeNativeMethods.TerminateProcess(Devart.Common.UnsafeNativeMethods.GetCurrentProcess(), 0)))
                    throw new OperationCanceledException();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ProcessInPdPackage(IProductInfo info, int productType, int laysenseStatus)
        {
            // Splits the packed status: low 16 bits as the day count, high 16 bits as the index
            // passed to the days-left format. For example, 0x1E0003 gives 3 and 0x1E.
            int daysLeft = laysenseStatus & UInt16.MaxValue;
            int productTypeIndex = laysenseStatus >> 16;
            ConsoleColor prevColor = ConsoleColor.White;

            // Positive days print a three-part message with the middle part in red, then a
            // formatted days line; zero prints a single red message.
            if(0 < daysLeft)
            {
                Console.Write(TrialDialog.GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxMZWZ0X1RleHQ="));
                Console.Write(" ");
                prevColor = ConsoleColor.White;
                try
                {
                    // Each colour read and write is wrapped on its own, so a failure there only
                    // loses the colouring and the text is still written.
                    prevColor = Console.ForegroundColor;
                }
                catch
                {
                }
                try
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                catch
                {
                }
                Console.Write(TrialDialog.GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxDZW50ZXJfVGV4dA=="));
                Console.Write(" ");
                try
                {
                    // Restores the colour read earlier; if that read failed, White is used.
                    Console.ForegroundColor = prevColor;
                }
                catch
                {
                }
                Console.Write(TrialDialog.GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxSaWdodF9UZXh0"));
                Console.Write(" ");
                Console.WriteLine(
                    string.Format(CultureInfo.CurrentCulture,
                        TrialDialog.GetLocalizedString("VHJpYWxEYXlzTGVmdA==")
                        , daysLeft
                        , productTypeIndex));
            }
            else
            {
                prevColor = ConsoleColor.White;
                try
                {
                    prevColor = Console.ForegroundColor;
                }
                catch
                {
                }
                try
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                catch
                {
                }
                // This message is looked up by a key passed through MiscUtils.FromBase64 into
                // StringResourceAttribute, unlike the keys above, which go to GetLocalizedString
                // unchanged.
                Console.WriteLine(new StringResourceAttribute(typeof(Devart.DbForge.SR), MiscUtils.FromBase64("VHJpYWxGb3JtX2xiVHJpYWxGaW5pc2hlZF9UZXh0")).GetValue());
                try
                {
                    Console.ForegroundColor = prevColor;
                }
                catch
                {
                }
            }
        }
    }
}

namespace Formatting
{
    /// <summary>
    /// Formatter that, for any argument, returns the localized days-left text built from the two
    /// values given to its constructor.
    /// </summary>
    internal sealed class DaysLeftFormatter : IFormatProvider, ICustomFormatter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DaysLeftFormatter(int tdaysLeft, int tproductTypeIndex)
        {
            daysLeft = tdaysLeft;
            productTypeIndex = tproductTypeIndex;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object GetFormat(Type formatType)
        {
            // Returns itself for every requested type, so string.Format always routes formatting
            // to Format below.
            return this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Format(string format, object arg, IFormatProvider provider)
        {
            // Ignores format and arg: every placeholder it serves gets the whole template filled
            // with daysLeft and productTypeIndex, using ServiceManager.CultureInfo.
            return string.Format(ServiceManager.CultureInfo,
                        TrialDialog.GetLocalizedString("VHJpYWxEYXlzTGVmdA==")
                        , daysLeft
                        , productTypeIndex);
        }

        private int daysLeft;
        private int productTypeIndex;
        /// <summary>
        /// Holds the resource type this class points to; this class never reads it.
        /// </summary>
        internal static System.Type ResourceClass = typeof(Devart.DbForge.SR);
    }
}
