// Stand-in for the product-information contracts of the maker's shell (Devart.Shell).
using System;
using System.Drawing;
using System.Reflection;

namespace Devart.Shell
{
    public enum ProductInfoString
    {
        CompanyName,
        HomeUrl,
        ProductName,
        ProductBaseName,
        PersonalNameKey,
        OrganizationNameKey,
        ProductEdition,
        WebsiteUrl,
        SupportEmail,
        SupportContactUrl,
        PurchaseUrl,
        HelpUrl,
        Copyright,
        Trademarks,
        ProductFamily,
        ProductCode,
        ProductDescription,
        ProductLineName,
        ShortProductName,
        SourceLabel,
        EulaText,
        ConfigFolderName,
        ProductDisplayName,
        ProductRegistryKey,
        ProductEditionWord,
        LockedFeatureText,
        ActivationHint,
        RestrictionMessage,
        ProductUsageRestriction,
        RestrictionDetail,
        Order,
        FeedBack,
        Caption
    }

    public enum ProductImage
    {
        ProductImage,
        SplashApplicationImage,
        Logo
    }

    public enum BuildType
    {
        Release,
        Alpha,
        Beta
    }

    public interface IProductInfo
    {
        string GetString(ProductInfoString stringValue);
        Image GetImage(ProductImage imageType);
        BuildType BuildType { get; }
        Icon Icon { get; }
        Version Version { get; }
    }

    public interface ILaysenseInfo
    {
        int LaysenseStatus { get; }
        void ValidateLaysense(int parameter);
    }

    /// <summary>
    /// Names the product an assembly belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ProductInfoAttribute : Attribute
    {
        public string ProductName { get; set; }
        public string ProductEdition { get; set; }
        public string ProductPrefix { get; set; }
        public string BuildType { get; set; }
        public string CompanyName { get; set; }
        public string ConfigFolderName { get; set; }
    }

    /// <summary>
    /// Names a string of a resource class; GetValue reads it and throws for a name the class lacks.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class StringResourceAttribute : Attribute
    {
        readonly Type resourceClass;
        readonly string resourceName;

        public StringResourceAttribute(Type resourceClass, string resourceName)
        {
            this.resourceClass = resourceClass;
            this.resourceName = resourceName;
        }

        public string GetValue()
        {
            PropertyInfo property = resourceClass.GetProperty(resourceName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (property == null)
                throw new MissingMemberException(resourceClass.FullName, resourceName);
            return (string)property.GetValue(null, null);
        }
    }
}
