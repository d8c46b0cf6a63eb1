/*
 * Shortens counts to one optional decimal place: 1500 gives "1.5k" and 2000000 gives "2M".
 */
namespace Timber_and_Stone.Utility
{
	public static class Utility
	{
		public static string FormatNumberPostfix(int number)
		{
			if (number >= 1000000)
				return (number / 1000000f).ToString("0.#") + "M";
			if (number >= 1000)
				return (number / 1000f).ToString("0.#") + "k";
			return number.ToString();
		}
	}
}
