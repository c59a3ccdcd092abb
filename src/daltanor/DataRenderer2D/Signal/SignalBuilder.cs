/*
 * Lazily builds quads across a unit-size rectangle centred on the origin, one per column out of
 * divide columns. The top and bottom edges can be moved by the signal's up and down curves at time
 * t, and vertex colours come from the gradient at each horizontal fraction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace daltanor.DataRenderer2D.Signal
{
    /// <summary>
    /// SignalData = Point Collections
    /// </summary>
    public class SignalBuilder
    {
        ISignalData _data;
        IUnitSize _unit;

        public SignalBuilder(ISignalData data, IUnitSize unit) {
            _data = data;
            _unit = unit;
        }

        public void ApplySignal(ref float x0, ref float x1, SignalData.SignalOneSet data) {
        }

        public IEnumerable<IMesh> Draw() {
            var unit = _unit.Size;
            var series = _data.Signal;

            //리스트의 수가 2개 이하는 제대로 표시 되지않음.
            //최소 2개요소 리스트를 리턴할 필요가 있음.
            var devide = series.divide;
            var gradient = series.Color;

            // Column width, used only for the starting vertices, since the loop resets every x.
            var x = unit.x / devide;
            var v0 = new Vertex((Vector3)new Vector2(-unit.x / 2, -unit.y / 2), Vector2.zero, Color.white);
            var v1 = new Vertex((Vector3)new Vector2(-unit.x / 2, unit.y / 2), Vector2.zero, Color.white);
            var v2 = new Vertex((Vector3)new Vector2(-unit.x / 2 + x, unit.y / 2), Vector2.zero, Color.white);
            var v3 = new Vertex((Vector3)new Vector2(-unit.x / 2 + x, -unit.y / 2), Vector2.zero, Color.white);

            // With divide 4, i takes 0, 0.25, 0.5 and 0.75, giving four quads.
            for (float i = 0; i < 1; i += 1 / devide) {
                // Clamped so the last column's right edge stays at the rectangle's edge.
                var next = Mathf.Min(1f, i + 1 / devide);

                v0.position.x = -unit.x / 2 + i * unit.x;
                v1.position.x = -unit.x / 2 + i * unit.x;
                v2.position.x = -unit.x / 2 + next * unit.x;
                v3.position.x = -unit.x / 2 + next * unit.x;

                // When up is unused, v1 and v2 keep the flat top edge set above.
                if (series.up.use) {
                    // up vertexs are v1, v2
                    v1.position.y = unit.y / 2 + series.up.Output(i , series.t);
                    v2.position.y = unit.y / 2 + series.up.Output(next , series.t);
                }

                if (series.down.use) {
                    // down vertexs are v0, v3
                    v0.position.y = -unit.y / 2 + series.down.Output(i , series.t);
                    v3.position.y = -unit.y / 2 + series.down.Output(next , series.t);
                }

                v0.color = gradient.Evaluate(i);
                v1.color = gradient.Evaluate(i);
                v2.color = gradient.Evaluate(next);
                v3.color = gradient.Evaluate(next);

                // Order is bottom-left, bottom-right, top-left, top-right.
                yield return new Quad(v0, v3, v1, v2);
            }

            // A default Quad comes after the column quads as the last element.
            yield return default(Quad);
        }
    }
}
