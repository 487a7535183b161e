/*
 * Declares the dispatch events of a native disc-recording source. Progress callbacks report
 * completed and total counts as int pairs, and burn-phase callbacks report estimated seconds.
 * Completion callbacks report a status or a success flag, and device callbacks identify a drive
 * with a uint. Unlike every other event interface in these files, it lacks the FHidden flag.
 */
using System.Runtime.InteropServices;

namespace SiteKioskRuntimeLib
{
    [ComImport()]
    [Guid("60538C9C-4170-40EE-9D94-4A7E8A1B089A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _ICDRecordingEvents
    {
        [DispId(10000)]
        void OnAddProgress([In] int nCompletedSteps, [In] int nTotalSteps);

        [DispId(10001)]
        void OnBlockProgress([In] int nCompleted, [In] int nTotal);

        [DispId(10002)]
        void OnTrackProgress([In] int nCurrentTrack, [In] int nTotalTracks);

        [DispId(10003)]
        void OnPreparingBurn([In] int nEstimatedSeconds);

        [DispId(10004)]
        void OnClosingDisc([In] int nEstimatedSeconds);

        [DispId(10005)]
        void OnBurnComplete([In] int Status);

        [DispId(10006)]
        void OnJobComplete([In] bool avb_Success);

        /// <summary>
        /// DispIds jump from 10006 to 10010 here, so the device callbacks form a separate numbered
        /// group. A sink must answer to these exact ids.
        /// </summary>
        [DispId(10010)]
        void OnVolumeInserted([In] uint adw_DeviceLetter);

        [DispId(10011)]
        void OnVolumeRemoved([In] uint adw_DeviceLetter);

        [DispId(10012)]
        void OnMediaInserted([In] uint adw_DeviceLetter);

        [DispId(10013)]
        void OnMediaRemoved([In] uint adw_DeviceLetter);
    }
}
