using winbioclasses;
using Xunit;
using static winbiowrapper.Types;

/// <summary>
/// The finger and sensor rules of the program's own Functions.
/// </summary>
public class FingerRulesTests
{
    [Fact]
    public void FingerNumbersMapToSubtypesAndBackToFingers()
    {
        WINBIO_BIOMETRIC_SUBTYPE[] subtypes =
        {
            WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER, WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER,
            WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER, WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER,
            WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB, WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB,
            WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER, WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER,
            WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER, WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER
        };
        FingerPos[] fingers =
        {
            FingerPos.LH_LITTLE, FingerPos.LH_RING, FingerPos.LH_MIDDLE, FingerPos.LH_INDEX, FingerPos.LH_THUMB,
            FingerPos.RH_THUMB, FingerPos.RH_INDEX, FingerPos.RH_MIDDLE, FingerPos.RH_RING, FingerPos.RH_LITTLE
        };
        for (int finger = 1; finger <= 10; finger++)
        {
            Assert.Equal(subtypes[finger - 1], Functions.DetermineSubfactor(finger));
            Assert.Equal(fingers[finger - 1], Functions.DetermineFingerposfromSubfactor(subtypes[finger - 1]));
        }
        Assert.Equal(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION, Functions.DetermineSubfactor(11));
        Assert.Equal(FingerPos.FINGER_UNKOWN, Functions.DetermineFingerposfromSubfactor(WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION));
        Assert.Equal(FingerPos.FINGER_UNKOWN, Functions.DetermineFingerposfromSubfactor((WINBIO_BIOMETRIC_SUBTYPE)11));
    }

    [Fact]
    public void NumberofSensorsReadsEachSchemaAndKeepsTheLastUnitId()
    {
        using (StubMachine machine = new StubMachine())
        {
            machine.Write("readers", StubMachine.Reader + StubMachine.SecondReader);
            Assert.Equal(2, Functions.NumberofSensors());
            Assert.Equal(2u, Functions.unitid_global);
        }
    }
}
