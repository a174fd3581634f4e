namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base class of the small data objects that the controller hands out.
	/// </summary>
	public abstract class FPBase
	{
	}
}
