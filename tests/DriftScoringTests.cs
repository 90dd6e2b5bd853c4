/*
 * Checks drift scoring on a straight track. Track writes the sector lines and resets the race, and
 * Drive feeds car and leader positions step by step. The cases then read back the overall output,
 * each sector's record and the console log.
 */
using PelvaLix.Points;
using UnityEngine;
using Xunit;

public class DriftScoringTests
{
    // A track along +z with one sector line across it at each given z.
    static IRaceXDS Track(params (float z, bool blank, float maxScores)[] sectors)
    {
        var xds = new RaceXDS();
        xds.SetCoordSys(Vector3.right, Vector3.forward, Vector3.up);
        xds.SetSpawnPoint(Vector3.zero, Vector3.forward);
        for (var i = 0; i < sectors.Length; i++)
            xds.WriteDriftSector(i, new Vector3(-5, 0, sectors[i].z), new Vector3(5, 0, sectors[i].z), sectors[i].blank, 1.5f, sectors[i].maxScores);
        xds.Reset();
        return xds;
    }

    // Steps of 0.1 s with the car's front point at each whole z from fromZ up to toZ, drifting at 10 m/s.
    static void Drive(IRaceXDS xds, int fromZ, int toZ, float angle)
    {
        for (var z = fromZ; z < toZ; z++)
        {
            xds.SetCarParams(10f, angle, 1f, new Vector3(0, 0, z));
            xds.SetLeaderParams(0f, new Vector3(0, 0, z + 5));
            xds.Update(0.1f);
        }
    }

    [Fact]
    public void DriftThroughSectorsScoresEachSectorAndLogsItsEntry()
    {
        var xds = Track((10, false, 100), (30, false, 100));
        var log = Host.Console(() => Drive(xds, 0, 40, 0.5f));

        Assert.Equal(1, xds.GetCurSector());
        xds.GetOutput(out var output);
        Assert.Equal(eRaceXDS_DriftState.eDriftPlusKeep, (eRaceXDS_DriftState)output.drift_state);
        Assert.Equal(2, output.num_drift_sectors);
        Assert.Equal(1.5f, output.drift_cur_sector_scFactor);
        // 20 steps in sector 0 and 10 in sector 1, each scoring 10 * 0.5 * 0.1.
        Assert.Equal(15f, output.drift_cur_scores, 3);
        xds.GetOutputDriftSector(0, out var first);
        Assert.Equal(new Vector3(-5, 0, 10), first.ln.p1);
        // Sector 0 covers z from 10 to 29, which is 20 steps. 20 × 10 × 0.5 × 0.1 gives 10 points,
        // and 20 × 0.1 gives 2 s.
        Assert.Equal(10f, first.mid_score, 3);
        Assert.Equal(2f, first.total_time, 3);
        Assert.Equal("XDS -> sector 0 entered\nXDS -> sector 1 entered\n", log.Replace("\r", ""));
    }

    [Fact]
    public void SectorRulesCapScoresSkipBlankSectorsAndCountSideChanges()
    {
        var xds = Track((10, false, 2), (30, true, 100));
        Host.Console(() =>
        {
            Drive(xds, 10, 30, 0.5f);
            Drive(xds, 30, 35, 0.5f);
            Drive(xds, 35, 36, -0.5f);
        });

        xds.GetOutput(out var output);
        Assert.Equal(eRaceXDS_DriftState.eDriftPlus2MinusTransfer, (eRaceXDS_DriftState)output.drift_state);
        Assert.True(output.drift_cur_sector_blank);
        xds.GetOutputDriftSector(0, out var capped);
        // Over its 20 steps sector 0 would earn 10, but its maxScores of 2 caps it.
        Assert.Equal(2f, capped.mid_score);
        Assert.Equal(0, capped.sideChangeCount);
        xds.GetOutputDriftSector(1, out var blank);
        // The blank sector scores nothing but still counts its time: z from 30 to 35 is six steps
        // of 0.1 s. The last step's angle of -0.5 moves the drift to the other side, which gives
        // the single side change and the plus-to-minus transfer state.
        Assert.Equal(0f, blank.mid_score);
        Assert.Equal(0.6f, blank.total_time, 3);
        Assert.Equal(1, blank.sideChangeCount);
    }
}
