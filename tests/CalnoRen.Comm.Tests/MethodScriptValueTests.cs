/*
 * Checks MethodScript's conversion between doubles and integer strings with an SI prefix, in both
 * directions, and its rounding of a value to script precision.
 */
namespace CalnoRen.Comm.Tests
{
    /// <summary>Numbers in scripts are integers with an SI prefix letter.</summary>
    public class MethodScriptValueTests
    {
        [Theory]
        [InlineData(0.1, "100m")]
        [InlineData(-0.5, "-500m")]
        [InlineData(1e-5, "10u")]
        [InlineData(4.7e-7, "470n")]
        [InlineData(1000, "1K")]
        [InlineData(0, "0")]
        public void A_value_is_written_as_an_integer_with_a_prefix(double value, string expected)
        {
            Assert.Equal(expected, MethodScript.ConvertValue(value));
            // The reverse conversion is compared to 12 decimal places, so, for example, "470n"
            // must give back 4.7e-7 up to rounding.
            Assert.Equal(value, MethodScript.ConvertValue(expected), 12);
        }

        [Fact]
        public void A_value_keeps_only_the_precision_a_script_holds()
        {
            // Compared to 9 decimals, so 16.78769 must come out as 16.788 and not merely close to
            // it.
            Assert.Equal(16.788, MethodScript.ConvertToMethodSCRIPTPrecision(16.78769), 9);
        }
    }
}
