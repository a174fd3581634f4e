namespace DRAVEVIO.Robotics.Dcl
{

	// ============================================================
	// Name:		IOConfiguration
	// <summary>
	/// Returns the infromation about of the I/O configuration. Is used in ControllerInfo.
	/// </summary>
	///
	public class IOConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the IOConfiguration class.
		/// </summary>
		///
		public IOConfiguration()
		{
		}


		// ============================================================
		/// <summary>
		/// Returns IO Unique Name.
		/// </summary>
		public string IoUniqueName
		{
			// A plain holder. No value is validated or normalised, and every string property stays
			// null until it is set.
			get { return _ioUniqueName; }
			set	{ _ioUniqueName = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Check Sum.
		/// </summary>
		public string IoCheckSum
		{
			get { return _ioCheckSum; }
			set	{ _ioCheckSum = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Created By.
		/// </summary>
		public string IoCreatedBy
		{
			get { return _ioCreatedBy; }
			set	{ _ioCreatedBy = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Created Date And Time.
		/// </summary>
		public string IoCreatedDateAndTime
		{
			// Dates are kept as the text the controller supplied and are not parsed. Any
			// comparison or sorting is left to the caller.
			get { return _ioCreatedDateAndTime; }
			set	{ _ioCreatedDateAndTime = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Version Number.
		/// </summary>
		public string IoVersionNo
		{
			get { return _ioVersionNo; }
			set	{ _ioVersionNo = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Validated By .
		/// </summary>
		public string IoValidatedBy
		{
			get { return _ioValidatedBy; }
			set	{ _ioValidatedBy = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Validated Date And Time.
		/// </summary>
		public string IoValidatedDateAndTime
		{
			get { return _ioValidatedDateAndTime; }
			set	{ _ioValidatedDateAndTime = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Controller Identifier.
		/// </summary>
		public string IoControllerID
		{
			get { return _ioControllerID; }
			set	{ _ioControllerID = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Locked By.
		/// </summary>
		public string IoLockedBy
		{
			get { return _ioLockedBy; }
			set	{ _ioLockedBy = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns IO Locked Date And Time.
		/// </summary>
		public string IoLockedDateAndTime
		{
			get { return _ioLockedDateAndTime; }
			set	{ _ioLockedDateAndTime = value; }
		}

		// Attributes
		private string _ioUniqueName;
		/// <summary>
		/// Every field defaults to null, because the constructor assigns nothing.
		/// </summary>
		private string _ioCheckSum;
		private string _ioCreatedBy;
		private string _ioCreatedDateAndTime;
		private string _ioVersionNo;
		private string _ioValidatedBy;
		private string _ioValidatedDateAndTime;
		private string _ioControllerID;
		private string _ioLockedBy;
		private string _ioLockedDateAndTime;
	}



	// ============================================================
	// Name:		SafetyConfiguration
	// <summary>
	/// Returns the infromation about of the safety configuration. Is used in ControllerInfo.
	/// </summary>
	///
	public class SafetyConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the SafetyConfiguration class.
		/// </summary>
		///
		public SafetyConfiguration()
		{
		}

		// ============================================================
		/// <summary>
		/// Returns Safety Unique Name.
		/// </summary>
		public string SafetyUniqueName
		{
			// The same plain holder pattern as IOConfiguration. No checks are made, and each value
			// is null until assigned.
			get { return _safetyUniqueName; }
			set	{ _safetyUniqueName = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns Safety Check Sum.
		/// </summary>
		public string SafetyCheckSum
		{
			get { return _safetyCheckSum; }
			set	{ _safetyCheckSum = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information who is the Safety Created By.
		/// </summary>
		public string SafetyCreatedBy
		{
			get { return _safetyCreatedBy; }
			set	{ _safetyCreatedBy = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information when current Safety configuration was created (date and time).
		/// </summary>
		public string SafetyCreatedDateAndTime
		{
			// Kept as text with no date parsing, so the format is whatever the source provided.
			get { return _safetyCreatedDateAndTime; }
			set	{ _safetyCreatedDateAndTime = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns Safety Version Number.
		/// </summary>
		public string SafetyVersionNo
		{
			get { return _safetyVersionNo; }
			set	{ _safetyVersionNo = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information who is the Safety Validated By.
		/// </summary>
		public string SafetyValidatedBy
		{
			get { return _safetyValidatedBy; }
			set	{ _safetyValidatedBy = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information when current Safety configuration has been validated (date and time).
		/// </summary>
		public string SafetyValidatedDateAndTime
		{
			get { return _safetyValidatedDateAndTime; }
			set	{ _safetyValidatedDateAndTime = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information who is the Safety Controller ID.
		/// </summary>
		public string SafetyControllerID
		{
			get { return _safetyControllerID; }
			set	{ _safetyControllerID = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information who is the Safety Locked By.
		/// </summary>
		public string SafetyLockedBy
		{
			get { return _safetyLockedBy; }
			set	{ _safetyLockedBy = value; }
		}

		// ============================================================
		/// <summary>
		/// Returns information when current Safety configuration has been locked (date and time).
		/// </summary>
		public string SafetyLockedDateAndTime
		{
			get { return _safetyLockedDateAndTime; }
			set	{ _safetyLockedDateAndTime = value; }
		}

		// Attributes
		private string _safetyUniqueName;
		/// <summary>
		/// All fields start as null.
		/// </summary>
		private string _safetyCheckSum;
		private string _safetyCreatedBy;
		private string _safetyCreatedDateAndTime;
		private string _safetyVersionNo;
		private string _safetyValidatedBy;
		private string _safetyValidatedDateAndTime;
		private string _safetyControllerID;
		private string _safetyLockedBy;
		private string _safetyLockedDateAndTime;
	}


	// ============================================================
	// Name:		SyncPosition
	// <summary>
	/// Returns information about of the sync positon configuration. Is used in ControllerInfo.
	/// </summary>
	///
	public class SyncPosition
	{
		/// <summary>
		/// Initializes a new instance of the SyncPosition class.
		/// </summary>
		///
		public SyncPosition()
		{
		}
		
		// ============================================================
		/// <summary>
		/// Returns if SwSyncAllowed.
		/// </summary>
		public bool SwSyncAllowed
		{
			// Defaults to false until set.
			get { return _swSyncAllowed; }
			set	{ _swSyncAllowed = value; }
		}
		
		// ============================================================
		/// <summary>
		/// Returns information about of the joint Identifier.
		/// </summary>
		public string JointID
		{
			get { return _jointID; }
			set	{ _jointID = value; }
		}
		
		// ============================================================
		/// <summary>
		/// Returns data about sync positon.
		/// </summary>
		public string SyncPositions
		{
			get { return _syncPositions; }
			set	{ _syncPositions = value; }
		}
		
		// ============================================================
		/// <summary>
		/// Returns data about actual position.
		/// </summary>
		public string ActualPosition
		{
			get { return _actualPosition; }
			set	{ _actualPosition = value; }
		}
		
		// Attributes
		private bool _swSyncAllowed;
		/// <summary>
		/// These strings default to an empty string rather than null, unlike the configuration
		/// classes above, so readers can use them without a null check.
		/// </summary>
		private string _jointID = "";
		private string _syncPositions = "";
		private string _actualPosition = "";
	}
}
