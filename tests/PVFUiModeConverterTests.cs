/*
 * Checks that PVFUiModeConverter offers exactly two fixed texts, one for each PVFUiMode, and
 * converts each text to its mode and each mode back to the same text.
 */
using System.ComponentModel;
using System.Linq;
using NinjaTrader.NinjaScript;
using Xunit;

public class PVFUiModeConverterTests
{
	[Fact]
	public void OffersBothModesAsTheirTextsAndReadsThemBack()
	{
		TypeConverter converter = new PVFUiModeConverter();

		// Both must be true for a property grid to show a closed list instead of free text entry.
		Assert.True(converter.GetStandardValuesSupported() && converter.GetStandardValuesExclusive());
		Assert.Equal(new[] { "Interfaz nativa de NinjaTrader", "Interfaz libre" }, converter.GetStandardValues().Cast<string>());
		Assert.Equal(PVFUiMode.Nativa, converter.ConvertFrom("Interfaz nativa de NinjaTrader"));
		Assert.Equal(PVFUiMode.Libre, converter.ConvertFrom("Interfaz libre"));
		Assert.Equal("Interfaz nativa de NinjaTrader", converter.ConvertTo(PVFUiMode.Nativa, typeof(string)));
		Assert.Equal("Interfaz libre", converter.ConvertTo(PVFUiMode.Libre, typeof(string)));
	}
}
