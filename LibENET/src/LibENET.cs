/*
 * Holds the library's shared enumerations and one plain data struct, with no behaviour; every enum
 * except eLogMsgColor gives its members explicit integer values, so casts to and from int stay
 * fixed.
 */
namespace LibENET
{
    public enum eDevType
    {
        /// <summary>
        /// Unknown is 0, so a default-initialised eDevType reads as Unknown.
        /// </summary>
        Unknown = 0,
        MARS = 1,
        VTIQ = 2,
        MARS60 = 3,
        PELTIER = 4
    };
    public enum eDevPar
    {
        TYPE = 0,
        PWM_Km = 1,
        Analog_Km = 2,
        Elec_Angle_Diff = 3,
        PWM_Elec_Angle = 4,
        J_MOTOR = 5,
        OMEGA_MAX = 6,
        TORQUE_MAX = 7,
        DC8_kP_Cr = 8,
        DC9_ki_Cr = 9,
        IMAX_AMPL = 10,
        RAWDATA = 11,
        IOFF_1_AMPL = 12,
        IOFF_2_AMPL = 13,
        IOFF_3_AMPL = 14,
        ICAL_1_AMPL = 15,
        ICAL_2_AMPL = 16,
        ICAL_3_AMPL = 17,

        RESERVED_NOT_USED1 = 18,
        RESERVED_NOT_USED2 = 19,

        Log_Ramp_Percent = 20,


        /// <summary>
        /// From here the identifiers are character codes. '!' is 33, above the highest numeric
        /// entry of 20, so the two groups cannot collide; gaps such as '7' are simply absent.
        /// </summary>
        TIVA_J_REF = (int)'!',
        TIVA_T1_OFFSET = (int)'%',
        TIVA_T2_OFFSET = (int)'&',
        TIVA_EBOX_SN = (int)'\'',

        PWM_ONLY = (int)'+',

        TIVA_J_REF2 = (int)'-',
        TIVA_SDRAM_Test = (int)'.',
        TIVA_FricLimTest = (int)'/',
        TIVA_Device_Test = (int)'0',
        TIVA_SkipInit = (int)'1',
        TIVA_FnCalConst = (int)'2',
        TIVA_FnKorrKonst = (int)'3',
        TIVA_ThermoGap = (int)'4',
        TIVA_OffsFnDelT = (int)'5',
        TIVA_LiftOffset = (int)'6',
        TIVA_LiftMaxSpd = (int)'8',
        TIVA_HMITestMode = (int)'9',
        TIVA_HMIZIP_Vers = (int)':',
        TIVA_Peltier = (int)';'
    };
    public enum eCorrections
    {
        TMC = 0,
        Friction = 1,
        G1_G2 = 2,
        PWM_TMC = 3,
        PWM_BitOffset = 4,
        AMC = 5,
        InertiaOsc = 6,
        InertiaRot = 7,
        Compliance = 8,
        ActCompliance = 9,
        CS_Torq= 10,
        G1_Lim= 11,
        /// <summary>
        /// None sits at 99, outside the contiguous range 0 to 11, so it never equals a real
        /// correction index.
        /// </summary>
        None = 99
    };

    public enum eLogMsgColor
    {
        /// <summary>
        /// There are no explicit values here: Black is 0 and each later member counts up by one, so
        /// reordering changes their numbers.
        /// </summary>
        Black,
        White,
        TestPass,
        Event,
        Indigo,  // Dunkelviolet (purple)
        Warning,
        Error
    };
    public enum eElement
    {
        START = 0x28, // '(',
        END = 0x29  //')'
    };

    public enum HubMagnetPos
    {
        Up = 0,
        Down = 1
    }

    public struct PreShearPointSubCycle
    {
        public int nPoint;
        public int nSubCycleCnt;
        public float fTau_max, fTau_end;
        public float fDetTime;
    }


}
