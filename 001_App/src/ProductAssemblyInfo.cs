using Devart.Shell;

// The product this assembly belongs to, read by LicensedProductInfo.
[assembly: ProductInfo(ProductName = "Data Generator", CompanyName = "Devart", ConfigFolderName = "DataGenerator")]
