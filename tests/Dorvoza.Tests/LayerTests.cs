/*
 * Checks the shape layers that mark out detection areas: hit tests, the grab-and-reshape drag,
 * cloning and XML storage. Every hit test and drag call takes a point plus a scale, and the point
 * is divided by that scale before it is compared with the envelope. A drag is a chain of calls.
 * Grab returns a grab object whose Status names the handle and whose Index names the vertex. Each
 * Reshape takes the previous grab and returns the next one, so a caller must keep passing back the
 * latest result. Box and Points flatten envelopes and vertex lists into int arrays so whole shapes
 * compare in one assertion.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Xunit;

namespace Dorvoza.Tests
{
    public class LayerTests
    {
        [Fact]
        public void RectangleIsInsideAndReshapes()
        {
            // The envelope runs from x 10 to 110 and from y 20 to 70. At scale 2, the point
            // (20,40) maps to (10,20), the top-left corner, which counts as inside. The point
            // (220,100) maps to (110,50), which lies on the right edge.
            var layer = new RectangleLayer(new Envelope(10, 20, 100, 50), true);
            Assert.True(layer.Reverse);
            Assert.True(layer.IsInside(new Point(20, 40), 2));
            Assert.False(layer.IsInside(new Point(220, 100), 2));   // right and bottom edges are outside

            // the top-left handle dragged past the bottom-right corner becomes the bottom-right one
            var grab = layer.Grab(new Point(22, 43), 2);
            Assert.Equal(GrabStatus.TopLeft, grab.Status);
            Assert.True(layer.IsGrabbed);
            // The point (22,43) maps to (11,21.5), which is near the top-left handle. Dragging it
            // to (240,160) maps to (120,80). That is past the opposite corner (110,70), so
            // (110,70) becomes the top-left and the handle turns into BottomRight, giving a 10 by
            // 10 envelope.
            grab = layer.Reshape(grab, new Point(240, 160), 2);
            Assert.Equal(GrabStatus.BottomRight, grab.Status);
            Assert.Equal(new[] { 110, 70, 10, 10 }, Box(layer.Envelope));

            // The point (243,150) maps to (121.5,75). It is within 2 of the right edge at x 120,
            // and its y lies between 70 and 80. The point (300,150) maps to (150,75), which is too
            // far from any edge to grab.
            Assert.Equal(GrabStatus.Right, layer.GetGrab(new Point(243, 150), 2).Status);
            Assert.Equal(GrabStatus.None, layer.GetGrab(new Point(300, 150), 2).Status);
            Assert.False(layer.IsGrabable(new Point(300, 150), 2));

            // moving the inside in steps smaller than one image pixel still adds up
            grab = layer.Grab(new Point(230, 150), 2);
            Assert.Equal(GrabStatus.Inside, grab.Status);
            // Each step moves 1 screen pixel, which is half an image pixel at scale 2. Feeding
            // back each returned grab makes the two halves total one pixel, so the envelope ends
            // at 111,71.
            grab = layer.Reshape(grab, new Point(231, 151), 2);
            grab = layer.Reshape(grab, new Point(232, 152), 2);
            Assert.Equal(new[] { 111, 71, 10, 10 }, Box(layer.Envelope));
        }

        [Fact]
        public void EllipseHitsOnlyTheInscribedEllipse()
        {
            // With false, Reverse stays off and the boundary is the inside of the ellipse. The
            // inscribed ellipse has its centre at (50,25) with semi-axes 50 and 25. For (95,25),
            // (45/50)² is 0.81, which is below 1, so the point is inside. For (12,7), 0.5776 +
            // 0.5184 gives 1.096, so the point is outside.
            var layer = new EllipseLayer(new Envelope(0, 0, 100, 50), false);
            Assert.Equal(Boundary.InsideOfEllipse, layer.Boundary);
            Assert.False(layer.Reverse);
            Assert.True(layer.IsInside(new Point(50, 25), 1));
            Assert.True(layer.IsInside(new Point(95, 25), 1));
            Assert.False(layer.IsInside(new Point(12, 7), 1));      // in the envelope's corner
            Assert.Equal(GrabStatus.None, layer.GetGrab(new Point(12, 7), 1).Status);
            Assert.Equal(GrabStatus.Inside, layer.GetGrab(new Point(50, 25), 1).Status);

            // The corner (100,50) is outside the ellipse itself, yet it still grabs the
            // BottomRight handle of the envelope.
            var grab = layer.Grab(new Point(100, 50), 1);
            Assert.Equal(GrabStatus.BottomRight, grab.Status);
            layer.Reshape(grab, new Point(200, 60), 1);
            Assert.Equal(new[] { 0, 0, 200, 60 }, Box(layer.Envelope));

            var copy = layer.Clone();
            Assert.IsType<EllipseLayer>(copy);
            Assert.Equal(Boundary.InsideOfEllipse, copy.Boundary);
        }

        [Fact]
        public void PolygonVerticesAreGrabbedMovedAndAdded()
        {
            // The square's four corners come out in order top-left, top-right, bottom-right,
            // bottom-left. With true, the boundary is ExcludesPolygon.
            var layer = new PolygonLayer(new Envelope(0, 0, 100, 100), true);
            Assert.Equal(Boundary.ExcludesPolygon, layer.Boundary);
            Assert.Equal(new[] { 0, 0, 100, 0, 100, 100, 0, 100 }, Points(layer));

            // the bottom-right vertex pulled in makes the square concave
            var grab = layer.Grab(new Point(102, 98), 1);
            Assert.Equal(GrabStatus.Vertex, grab.Status);
            Assert.Equal(2, grab.Index);
            // After the move, the vertices are (0,0), (100,0), (30,30) and (0,100). The point
            // (80,80) now falls in the notch. The envelope stays 0,0,100,100 because (100,0) and
            // (0,100) still span it.
            layer.Reshape(grab, new Point(30, 30), 1);
            Assert.False(layer.IsInside(new Point(80, 80), 1));
            Assert.True(layer.IsInside(new Point(5, 80), 1));
            Assert.Equal(new[] { 0, 0, 100, 100 }, Box(layer.Envelope));

            // a press on an edge adds a vertex there and drags it
            Assert.Equal(GrabStatus.Edge, layer.GetGrab(new Point(50, 3), 1).Status);
            // Grabbing on the edge between vertex 0 and vertex 1 inserts a new vertex at index 1
            // and returns it as a Vertex grab. Dragging that vertex to y -40 stretches the
            // envelope to a height of 140.
            grab = layer.Grab(new Point(50, 3), 1);
            Assert.Equal(GrabStatus.Vertex, grab.Status);
            layer.Reshape(grab, new Point(50, -40), 1);
            Assert.Equal(new[] { 0, 0, 50, -40, 100, 0, 30, 30, 0, 100 }, Points(layer));
            Assert.Equal(new[] { 0, -40, 100, 140 }, Box(layer.Envelope));

            // the inside moves the whole polygon
            grab = layer.Grab(new Point(10, 10), 1);
            Assert.Equal(GrabStatus.Inside, grab.Status);
            // The drag moves by (5,20), so every vertex and the envelope shift by that amount:
            // 0,-40 becomes 5,-20.
            layer.Reshape(grab, new Point(15, 30), 1);
            Assert.Equal(new[] { 5, -20, 100, 140 }, Box(layer.Envelope));

            // The clone holds its own vertex objects. Changing the copy leaves the original's
            // first X at 5.
            var copy = (PolygonLayer)layer.Clone();
            copy.Vertexes[0].X = 999;
            Assert.Equal(5, layer.Vertexes[0].X);
        }

        [Fact]
        public void StarCentreIsInsideAsTheMaskFillsIt()
        {
            // Page2 fills polygons by the winding rule, which keeps a star's centre filled
            var star = new PolygonLayer { Vertexes = { new Vertex(50, 0), new Vertex(79, 90), new Vertex(2, 31), new Vertex(98, 31), new Vertex(21, 90) } };
            Assert.True(star.IsInside(new Point(50, 50), 1));
            Assert.True(star.IsInside(new Point(50, 10), 1));
            Assert.False(star.IsInside(new Point(5, 80), 1));
        }

        [Fact]
        public void SpotDetectionStoresItsLayers()
        {
            // The round trip has to restore each layer's concrete type from the base-typed list.
            // It also has to map Reverse true to the matching Excludes boundary.
            var spot = new SpotDetection { IsEnabled = true };
            // TimeRange takes hour, minute, hour, minute, and it prints with two-digit fields as
            // "08:00 - 17:30".
            spot.Layers.Add(new RectangleLayer(new Envelope(1, 2, 3, 4), true) { Adjust = 7, TimeRange = new TimeRange(8, 0, 17, 30) });
            spot.Layers.Add(new EllipseLayer(new Envelope(5, 6, 7, 8), true));
            var polygon = new PolygonLayer(new Envelope(0, 0, 10, 10), false);
            // Removing the fourth vertex leaves a triangle, which shows the vertex list itself is
            // stored rather than rebuilt from the envelope.
            polygon.Vertexes.RemoveAt(3);
            spot.Layers.Add(polygon);

            var xs = new XmlSerializer(typeof(SpotDetection));
            var writer = new StringWriter();
            xs.Serialize(writer, spot);
            var back = (SpotDetection)xs.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new[] { typeof(RectangleLayer), typeof(EllipseLayer), typeof(PolygonLayer) }, back.Layers.Select(l => l.GetType()).ToArray());
            Assert.Equal(new[] { Boundary.ExcludesRectangle, Boundary.ExcludesEllipse, Boundary.InsideOfPolygon }, back.Layers.Select(l => l.Boundary).ToArray());
            Assert.Equal(new[] { 1, 2, 3, 4 }, Box(back.Layers[0].Envelope));
            Assert.Equal(7, back.Layers[0].Adjust);
            Assert.Equal("08:00 - 17:30", back.Layers[0].TimeRange.ToString());
            Assert.Equal(new[] { 0, 0, 10, 0, 10, 10 }, Points(back.Layers[2]));
        }

        /// <summary>
        /// The array order is X, Y, Width, Height.
        /// </summary>
        static int[] Box(Envelope e) { return new[] { e.X, e.Y, e.Width, e.Height }; }
        /// <summary>
        /// Each vertex contributes its X then its Y, in list order.
        /// </summary>
        static int[] Points(Layer l) { return l.Vertexes.SelectMany(v => new[] { v.X, v.Y }).ToArray(); }
    }
}
