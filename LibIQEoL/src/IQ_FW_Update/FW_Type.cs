namespace IQ_FW_Update
{
	// type of FW image files
	public enum FW_Type
	{
		/// <summary>
		/// None is value 0, so an unset FW_Type reads as None.
		/// </summary>
		None,
		MICRO1_TIVA,
		MICRO2_DSP,
		MICRO3_HMI,
		HMI_ZIP
	}
}
