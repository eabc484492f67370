/*
 * Checks that DensInput's test methods raise fixed raw densitometer text through DataInReceived.
 */
using DensitometerInput;

namespace PhotolabQC.Tests;

public class DensInputTests
{
    [Fact]
    public void TestMethodsRaiseTheRawTextOfADensitometer()
    {
        var dens = new DensInput();
        var received = new List<string>();
        dens.DataInReceived += (_, raw) => received.Add(raw);

        dens.TestReversal();
        dens.TestFilm();
        for (int i = 0; i < 4; i++) dens.TestPaper();

        Assert.Equal("R111 G222 B333" + Environment.NewLine, received[0]);
        Assert.StartsWith("c0.11" + Environment.NewLine + "m0.11", received[1]);
        // Successive TestPaper calls raise one reading in three pieces, and the fourth call starts
        // it over.
        Assert.Equal(new[] { "C1.", "69 M1.65", " Y1.63 ", "C1." }, received.Skip(2));
    }
}
