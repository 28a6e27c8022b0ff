// Stand-in for the NavisworksDrawing renderer. It reads a coordination model from a file in a plain
// JSON format of its own:
//   { "parameters": [ { "category": "...", "name": "...", "value": "..." } ],
//     "objects": [ { "id": 1, "externalId": "...", "min": [x, y, z], "max": [x, y, z],
//                    "parameters": [ ... ] } ] }
// A parameter without a category is listed under the title the caller gives. Nothing is put on a
// screen: RenderScene keeps which objects are drawn, and picks and snaps answer from the boxes of
// the drawn objects, seen in an orthographic view of one model unit per pixel centred on the camera.
// A clip plane cuts away what lies on the side its normal points to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;

namespace NavisworksDrawing
{
    public class NavisworksDrawing
    {
        private class ModelParameter
        {
            public string Category { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
        }

        private class ModelObject
        {
            public ulong Id { get; set; }
            public string ExternalId { get; set; }
            public double[] Min { get; set; }
            public double[] Max { get; set; }
            public List<ModelParameter> Parameters { get; set; } = new List<ModelParameter>();
        }

        private class ModelFile
        {
            public List<ModelParameter> Parameters { get; set; } = new List<ModelParameter>();
            public List<ModelObject> Objects { get; set; }
        }

        private readonly ModelFile m_model;
        private readonly HashSet<ulong> m_drawn = new HashSet<ulong>();

        private NavisworksDrawing(ModelFile model)
        {
            m_model = model;
        }

        /// <summary>
        /// Loads a model, or returns null when the file can't be read as one. A source that is not
        /// a rooted path is in the cloud: it is read only with a token, and only from a file: address.
        /// </summary>
        public static NavisworksDrawing Create(string localPath)
        {
            if (!Path.IsPathRooted(localPath) && string.IsNullOrEmpty(AuthenticationProvider.Instance?.GetToken()))
            {
                return null;
            }

            string file = Uri.TryCreate(localPath, UriKind.Absolute, out Uri address) && address.IsFile ? address.LocalPath : localPath;
            try
            {
                ModelFile model = JsonSerializer.Deserialize<ModelFile>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                return model?.Objects == null ? null : new NavisworksDrawing(model);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Close()
        {
            m_drawn.Clear();
        }

        public void Destroy()
        {
            m_drawn.Clear();
            m_model.Objects.Clear();
        }

        public Outline GetBoundingBox()
        {
            if (m_model.Objects.Count == 0)
            {
                return null;
            }

            return new Outline(new XYZ(m_model.Objects.Min(o => o.Min[0]), m_model.Objects.Min(o => o.Min[1]), m_model.Objects.Min(o => o.Min[2])),
                               new XYZ(m_model.Objects.Max(o => o.Max[0]), m_model.Objects.Max(o => o.Max[1]), m_model.Objects.Max(o => o.Max[2])));
        }

        // Colours and materials only matter on a screen, which this stand-in has not.
        public void OverrideColor(Color color)
        {
        }

        public void RegisterMaterial(Color color)
        {
        }

        public void RegisterMaterial(Color color, double transparency)
        {
        }

        /// <summary>
        /// Draws the given objects only, or else every object that is not hidden.
        /// </summary>
        public void RenderScene(DisplayStyle displayStyle, List<ulong> hiddenObjects, List<ulong> onlyObjects, Dictionary<ulong, Color> objectColors, Color defaultColor)
        {
            m_drawn.Clear();
            foreach (ModelObject o in m_model.Objects)
            {
                if (onlyObjects != null ? onlyObjects.Contains(o.Id) : hiddenObjects == null || !hiddenObjects.Contains(o.Id))
                {
                    m_drawn.Add(o.Id);
                }
            }
        }

        /// <summary>
        /// The drawn objects under a pixel or in a box of pixels of the clip rectangle, nearest first;
        /// for a pixel only the nearest one.
        /// </summary>
        public IList<ulong> Pick(Camera camera, Rectangle clipRect, List<ClipPlane> clipPlanes, int xMin, int yMin, int xMax, int yMax, double tolerance)
        {
            double cx = (clipRect.Left + clipRect.Right) / 2.0;
            double cy = (clipRect.Top + clipRect.Bottom) / 2.0;
            List<ulong> hits = Hits(camera.EyePosition, camera.ViewDirection, camera.UpDirection,
                Math.Min(xMin, xMax) - cx - tolerance, Math.Max(xMin, xMax) - cx + tolerance,
                cy - Math.Max(yMin, yMax) - tolerance, cy - Math.Min(yMin, yMax) + tolerance,
                clipPlanes.Select(p => (p.Normal, p.Origin))).Select(o => o.Id).ToList();
            return (xMin == xMax && yMin == yMax) ? hits.Take(1).ToList() : hits;
        }

        /// <summary>
        /// Snap points (box corners) and snap lines (box edges, as pairs of points) of the drawn
        /// objects on the line of sight through the point.
        /// </summary>
        public void GetSnaps(XYZ point, XYZ viewDirection, XYZ upDirection, List<Plane> clipPlanes, ref List<XYZ> snapLines, ref List<XYZ> snapPoints)
        {
            AddSnaps(Hits(point, viewDirection, upDirection, 0, 0, 0, 0, clipPlanes.Select(p => (p.Normal, p.Origin))), out snapLines, out snapPoints);
        }

        public void GetSnaps(XYZ point, Camera camera, Rectangle clipRect, List<ClipPlane> clipPlanes, ref List<XYZ> snapLines, ref List<XYZ> snapPoints)
        {
            AddSnaps(Hits(point, camera.ViewDirection, camera.UpDirection, 0, 0, 0, 0, clipPlanes.Select(p => (p.Normal, p.Origin))), out snapLines, out snapPoints);
        }

        private static void AddSnaps(IEnumerable<ModelObject> objects, out List<XYZ> snapLines, out List<XYZ> snapPoints)
        {
            snapLines = new List<XYZ>();
            snapPoints = new List<XYZ>();
            foreach (ModelObject o in objects)
            {
                XYZ[] corners = Corners(o);
                snapPoints.AddRange(corners);
                for (int i = 0; i < 8; i++)
                {
                    for (int axis = 1; axis < 8; axis <<= 1)
                    {
                        if ((i & axis) == 0)
                        {
                            snapLines.Add(corners[i]);
                            snapLines.Add(corners[i | axis]);
                        }
                    }
                }
            }
        }

        private static XYZ[] Corners(ModelObject o)
        {
            return Enumerable.Range(0, 8).Select(i => new XYZ((i & 1) == 0 ? o.Min[0] : o.Max[0], (i & 2) == 0 ? o.Min[1] : o.Max[1], (i & 4) == 0 ? o.Min[2] : o.Max[2])).ToArray();
        }

        private static double Dot(XYZ a, XYZ b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// The drawn, unclipped objects whose box, seen from the origin along the view direction,
        /// overlaps [uMin, uMax] x [vMin, vMax] on the right and up axes, nearest first.
        /// </summary>
        private List<ModelObject> Hits(XYZ origin, XYZ viewDirection, XYZ upDirection, double uMin, double uMax, double vMin, double vMax, IEnumerable<(XYZ normal, XYZ origin)> clipPlanes)
        {
            XYZ right = viewDirection.CrossProduct(upDirection);
            var hits = new List<(ModelObject obj, double depth)>();
            foreach (ModelObject o in m_model.Objects.Where(o => m_drawn.Contains(o.Id)))
            {
                XYZ[] relative = Corners(o).Select(c => new XYZ(c.X - origin.X, c.Y - origin.Y, c.Z - origin.Z)).ToArray();
                XYZ centre = new XYZ((o.Min[0] + o.Max[0]) / 2, (o.Min[1] + o.Max[1]) / 2, (o.Min[2] + o.Max[2]) / 2);
                bool clipped = clipPlanes.Any(p => Dot(new XYZ(centre.X - p.origin.X, centre.Y - p.origin.Y, centre.Z - p.origin.Z), p.normal) > 0);
                if (!clipped && relative.Min(c => Dot(c, right)) <= uMax && relative.Max(c => Dot(c, right)) >= uMin &&
                    relative.Min(c => Dot(c, upDirection)) <= vMax && relative.Max(c => Dot(c, upDirection)) >= vMin)
                {
                    hits.Add((o, relative.Min(c => Dot(c, viewDirection))));
                }
            }

            return hits.OrderBy(h => h.depth).Select(h => h.obj).ToList();
        }

        public string GetObjectExternalId(ulong objectId)
        {
            return Find(objectId)?.ExternalId ?? string.Empty;
        }

        public void GetExternalIdsMapping(List<string> externalIds, ref IDictionary<string, ulong> idsMapping)
        {
            foreach (ModelObject o in m_model.Objects.Where(o => externalIds.Contains(o.ExternalId)))
            {
                idsMapping[o.ExternalId] = o.Id;
            }
        }

        public void GetAllParametersInfo(string categoryTitle, ref IList<ExternalDataPropertyInfo> paramsInfo)
        {
            AddInfo(m_model.Objects.SelectMany(o => o.Parameters), categoryTitle, paramsInfo);
        }

        public void GetObjectParametersInfo(ulong objectId, string categoryTitle, ref IList<ExternalDataPropertyInfo> paramsInfo)
        {
            AddInfo(Find(objectId)?.Parameters ?? new List<ModelParameter>(), categoryTitle, paramsInfo);
        }

        public string GetObjectParameterValue(ulong objectId, string category, string name)
        {
            return Value(Find(objectId)?.Parameters, category, name);
        }

        public void GetModelParametersInfo(string categoryTitle, ref IList<ExternalDataPropertyInfo> paramsInfo)
        {
            AddInfo(m_model.Parameters, categoryTitle, paramsInfo);
        }

        public string GetModelParameterValue(string category, string name)
        {
            return Value(m_model.Parameters, category, name);
        }

        private ModelObject Find(ulong objectId)
        {
            return m_model.Objects.FirstOrDefault(o => o.Id == objectId);
        }

        private static string Value(List<ModelParameter> parameters, string category, string name)
        {
            return parameters?.FirstOrDefault(p => (p.Category ?? string.Empty) == category && p.Name == name)?.Value ?? string.Empty;
        }

        private static void AddInfo(IEnumerable<ModelParameter> parameters, string categoryTitle, IList<ExternalDataPropertyInfo> paramsInfo)
        {
            foreach (ModelParameter p in parameters.GroupBy(p => (p.Category, p.Name)).Select(g => g.First()))
            {
                paramsInfo.Add(new ExternalDataPropertyInfo()
                {
                    CategoryName = p.Category ?? string.Empty,
                    CategoryDisplayName = p.Category ?? categoryTitle,
                    KeyName = p.Name,
                    DisplayName = p.Name
                });
            }
        }
    }
}
