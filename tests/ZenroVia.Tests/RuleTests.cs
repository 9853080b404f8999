using MjLib.DB;
using Xunit;

namespace ZenroVia.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData(10006, 1, 0, 9096, 910)]     // VAT 909.6 rounded
        [InlineData(10006, 1, 1, 9097, 909)]     // VAT 909.6 truncated
        [InlineData(10000, 1, 2, 9090, 910)]     // VAT rounded up
        [InlineData(-10000, 1, 2, -9090, -910)]  // return line: same split with the sign
        [InlineData(10000, 0, 0, 10000, 0)]      // tax-free
        public void VatSplitOfTaxIncludedTotal(double total, int taxType, int calcType, double supAmt, double vat)
        {
            FnPrice.GetPriceAmtVatByTotal(total, 4, (TableBase.TaxType)taxType, (TableBase.TaxCalculateType)calcType, out double price, out double sup, out double v);
            Assert.Equal(total / 4, price);
            Assert.Equal(supAmt, sup);
            Assert.Equal(vat, v);
        }
    }
}
