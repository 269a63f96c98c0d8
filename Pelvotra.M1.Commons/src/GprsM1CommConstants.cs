/*
 * Lowercase tokens and a single-bar separator used in device messages.
 */
namespace Pelvotra.M1.Commons
{
	public struct GprsM1CommConstants
	{
		public const string UPG = "upg";
		public const string CONN = "con";

		public const string BAR_SEPARATOR = "|";
	}
}
