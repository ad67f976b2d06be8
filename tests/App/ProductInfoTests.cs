/*
 * Tests the licensed product information and the trial dialog. Product sets the per-product values
 * through the setters. The string test shows which values come back from those setters, which are
 * fixed elsewhere, and how a bare site and an email gain a scheme. TrialTests show the dialog with
 * two packed state values and check when closing takes effect. The last test swaps the static
 * license state through reflection, restoring it afterwards, to check that an expired trial
 * cancels the start.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Devart.DbForge.SqlComplete.AddIn;
using Devart.Shell;
using DevExpress.XtraEditors;
using Licensing;
using TrialNotice;
using Xunit;

namespace Tests.App {
   public class ProductInfoTests {
      class Product : LicensedProductInfo {
         public Product(string edition) {
            Edition = edition;
            SetWebsiteUrl("www.site.example");
            SetPurchaseUrl("http://shop.example/buy");
            // The email is read back as a mailto: URL.
            SetSupportEmail("help@site.example");
            SetCopyrightNotice("Copyright notice");
         }
      }

      [Fact]
      public void StringsComeFromTheAssemblysProductInfoAndTheSetters() {
         var info = new Product("Professional");
         Assert.Equal("Devart", info.GetString(ProductInfoString.CompanyName));
         Assert.Equal("Data Generator", info.GetString(ProductInfoString.ProductName));
         Assert.Equal("Devart Data Generator", info.GetString(ProductInfoString.OrganizationNameKey));
         Assert.Equal("Devart DataGenerator", info.GetString(ProductInfoString.ProductRegistryKey));
         Assert.Equal("DataGenerator", info.GetString(ProductInfoString.ConfigFolderName));
         Assert.Equal("Professional", info.GetString(ProductInfoString.ProductEdition));
         Assert.Equal("http://www.site.example", info.GetString(ProductInfoString.WebsiteUrl));
         Assert.Equal("http://shop.example/buy", info.GetString(ProductInfoString.PurchaseUrl));
         Assert.Equal("mailto:help@site.example", info.GetString(ProductInfoString.SupportContactUrl));
         Assert.Equal("Copyright notice", info.GetString(ProductInfoString.Copyright));
         // Values never set read back as empty strings, not null.
         Assert.Equal("", info.GetString(ProductInfoString.Trademarks));
         Assert.Equal("", info.GetString(ProductInfoString.Order));
      }

      /// <summary>
      /// Express is returned as itself, while an empty edition yields the other word in the second
      /// row.
      /// </summary>
      [Theory]
      [InlineData("Express", "Express")]
      [InlineData("", "Russian")]
      public void TheEditionWordNamesKnownEditionsOnly(string edition, string word) {
         Assert.Equal(word, new Product(edition).GetString(ProductInfoString.ProductEditionWord));
      }
   }

   public class TrialTests {
      [Fact]
      public void WithDaysLeftTheDialogClosesOnlyAfterItsCountdown() {
         // This state differs from the next test's only in its low 16 bits, 5 here and 0 there;
         // (30 << 16) | 5 is 1966085.
         using (var dialog = new TrialDialog(new LicensedProductInfo(), (30 << 16) | 5)) {
            dialog.Show();
            // Close before the countdown is refused, and the dialog stays visible.
            dialog.Close();
            Assert.True(dialog.Visible);
            Assert.False(dialog.Get<LabelControl>("trialFinishedLabel").Visible);
            var started = DateTime.Now;
            dialog.Get<SimpleButton>("closeButton").PerformClick();
            // Two seconds after the click there is still no OK result.
            Ui.Pump(() => dialog.DialogResult == DialogResult.OK, 2);
            Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            dialog.Close();
            Assert.True(dialog.Visible);
            // Within eight more seconds it closes with OK, more than four seconds after the click.
            Ui.Pump(() => dialog.DialogResult == DialogResult.OK, 8);
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Assert.True(DateTime.Now - started > TimeSpan.FromSeconds(4));
         }
      }

      [Fact]
      public void WithNoDaysLeftTheDialogShowsTheFinishedTextAndClosesOnTheFirstTick() {
         // With the low bits zero, the finished label shows in place of the progress bar.
         using (var dialog = new TrialDialog(new LicensedProductInfo(), 30 << 16)) {
            dialog.Show();
            Assert.True(dialog.Get<LabelControl>("trialFinishedLabel").Visible);
            Assert.False(dialog.Get<ProgressBarControl>("trialProgressBar").Visible);
            dialog.Get<SimpleButton>("closeButton").PerformClick();
            // The result arrives within one second of the click.
            Ui.Pump(() => dialog.DialogResult == DialogResult.OK, 1);
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
         }
      }

      [Fact]
      public void AnExpiredTrialCancelsTheStart() {
         using (var test = new TestShell()) {
            // licenseState is a private static object array, and the test writes slots 0 and 3
            // directly; slot 3 gets a path to a file that does not exist.
            var state = (object[])typeof(LicensedProductInfo).GetField("licenseState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The array is static and shared, so a shallow copy is kept for finally to restore
            // every slot.
            var saved = (object[])state.Clone();
            state[0] = 30 << 16;
            state[3] = Path.Combine(test.Folder, "no-trial-record");
            try {
               // The check method is called with -1 and must throw OperationCanceledException.
               Assert.Throws<OperationCanceledException>(() => ReflectionUtils.InvokeVoid(new LicensedProductInfo(), "CheckLaysenseLicense", new object[] { -1 }));
            }
            finally {
               Array.Copy(saved, state, state.Length);
            }
         }
      }
   }
}
