/*
 * Implementers are called back with the Direction that has just completed.
 */
namespace DirectorSystem
{
	public interface IDirectionCompleteHandler
	{
		void DirectionComplete(Direction direction);
	}
}
