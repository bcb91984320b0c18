/*
 * Internal choice of how something applies, with Overwriting as the zero default.
 */
namespace DirectorSystem
{
	internal enum ApplicationType
	{
		Overwriting,
		Additive
	}
}
