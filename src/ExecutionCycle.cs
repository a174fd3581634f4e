namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// How often the program runs when it is started.
	/// </summary>
	public enum ExecutionCycle
	{
		/// <summary>
		/// The program runs once.
		/// </summary>
		Once,
		/// <summary>
		/// The program runs again and again.
		/// </summary>
		Forever,
		/// <summary>
		/// The cycle is kept as it is.
		/// </summary>
		AsIs
	}
}
