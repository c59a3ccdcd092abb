/*
 * Checks that SignalBuilder draws one quad per division of a strip and then a default quad, with
 * the wave raising the top edge and the gradient colouring across the width.
 */
using System.Linq;
using daltanor.DataRenderer2D;
using daltanor.DataRenderer2D.Signal;
using UnityEngine;
using Xunit;

public class SignalBuilderTests
{
    class Strip : ISignalData, IUnitSize
    {
        public SignalData Signal { get; } = new SignalData();
        public Vector2 Size => new Vector2(8, 2);
    }

    [Fact]
    public void DrawGivesOneQuadPerDivisionWithTheWaveOnTop()
    {
        var strip = new Strip();
        strip.Signal.divide = 4;
        strip.Signal.up.use = true;
        strip.Signal.t = 0.25f;
        strip.Signal.Color.SetKeys(
            new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });

        // Width 8 in four divisions gives quads 2 units wide; centred on zero, the second spans -2
        // to 0, and height 2 puts the flat bottom at -1.
        var quads = new SignalBuilder(strip, strip).Draw().Cast<Quad>().ToList();

        // Four quads across the strip and the closing empty one.
        Assert.Equal(5, quads.Count);
        Assert.Equal(default(Quad), quads[4]);
        var second = quads[1];
        Assert.Equal(-2f, second.v0.position.x, 3);
        Assert.Equal(0f, second.v1.position.x, 3);
        // The top edge follows the wave; the bottom stays flat when down is off.
        Assert.Equal(1f + strip.Signal.up.Output(0.25f, 0.25f), second.v2.position.y, 3);
        Assert.Equal(-1f, second.v0.position.y, 3);
        // Its right corner sits at x 0, the middle of the strip, so it takes the gradient's
        // midpoint between red and green.
        Assert.Equal(Color.Lerp(Color.red, Color.green, 0.5f), second.v1.color);
    }
}
