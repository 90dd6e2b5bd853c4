/*
 * Defines the data exchanged with the engine: a drift-state enumeration and two structs that the
 * engine writes into managed memory. Sequential layout with Pack = 4 fixes field order and
 * alignment, so the fields must keep the native order and sizes.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace PelvaLix.Points
{
    public enum eRaceXDS_DriftState
    {
        eDriftPlus2MinusTransfer,

        eDriftMinus2PlusTransfer,
        eDriftMinusKeep,
        eDriftPlusKeep,
        eDriftNo,
        /// <summary>
        /// The first five members take 0 to 4. eDriftStart is 41, and numbering then restarts at 5,
        /// giving eDriftPlusInit 6 through eDriftInitFail 9.
        /// </summary>
        eDriftStart = 41,
        eDriftMinusInit = 5,
        eDriftPlusInit,
        eDriftPlus2MinusInit,
        eDriftMinus2PlusInit,
        eDriftInitFail
    };

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sRaceXDS_Output
    {
        public int drift_show_info;
        public int drift_show_ang;

        public float driftang;
        public float driftangAbs;
        public float driftvel;
        public float driftang_tar;
        public float sm_ang;

        public int drift_state;

        public int num_drift_sectors;

        public float drift_transfer_time;
        public float drift_transfer_time_last;
        public float drift_init_time;
        public float drift_init_max_spd;
        public float drift_prev_max_ang;
        public float drift_cur_scores;

        public int drift_cur_sector;
        /// <summary>
        /// U1 marshals the flag as one byte rather than the default four-byte BOOL. Pack = 4 then
        /// places the next float three bytes later.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool drift_cur_sector_blank;
        public float drift_cur_sector_scFactor;
        public float correction_angle;
        public float correction_factor;
        public float last_transfer_syncfactor;
        public float last_init_syncfactor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RX_Line
    {
        public Vector3 p1;
        public Vector3 p2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sRaceXDS_DriftSector
    {

        /// <summary>
        /// Two Vector3 values inline, six floats.
        /// </summary>
        public RX_Line ln;

        [MarshalAs(UnmanagedType.U1)]
        public bool isblank;

        public int sideChangeCount;
        public float sideChangeFactor;
        public float max_scores;
        public float mid_score;
        public float mid_score_time;
        public float total_time;

    }
}
