// Stand-in for the road-design host's civil objects (Autodesk.Civil, Autodesk.Civil.ApplicationServices,
// Autodesk.Civil.DatabaseServices): profiles, corridors and TIN surfaces; not the real API. Alignments are
// in Alinhamento.cs. Every value is computed from what the drawing file gives.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil
{
    public enum ProfileType { EG, FG }

    public class PointNotOnEntityException : Exception
    {
        public PointNotOnEntityException(string message) : base(message) { }
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument =>
            new CivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        private readonly Database database;
        internal CivilDocument(Database database) { this.database = database; }

        public ObjectIdCollection GetAlignmentIds() => new ObjectIdCollection(database.Alinhamentos);
        public ObjectIdCollection GetSurfaceIds() => new ObjectIdCollection(database.Superficies);
        public ObjectIdCollection CorridorCollection => new ObjectIdCollection(database.Corredores);
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public class Profile : DBObject
    {
        // PVIs em ordem de estaca, ligados por rampas retas
        internal readonly List<(double Estaca, double Cota)> Pvis = new List<(double, double)>();

        public string Name { get; internal set; }
        public ProfileType ProfileType { get; internal set; }
        public double StartingStation => Pvis[0].Estaca;
        public double Length => Pvis[Pvis.Count - 1].Estaca - StartingStation;

        /// <summary>
        /// Only straight grades between PVIs are interpolated here; a Civil 3D profile with
        /// vertical curves at its PVIs gives the elevation on the curve instead.
        /// </summary>
        public double ElevationAt(double station)
        {
            if (station < StartingStation || station > StartingStation + Length)
                throw new ArgumentOutOfRangeException(nameof(station), station, $"Station outside profile {Name}.");
            for (int i = 1; i < Pvis.Count; i++)
            {
                if (station <= Pvis[i].Estaca)
                {
                    var (e0, c0) = Pvis[i - 1];
                    var (e1, c1) = Pvis[i];
                    return c0 + (c1 - c0) * (station - e0) / (e1 - e0);
                }
            }
            return Pvis[0].Cota;
        }
    }

    public class Corridor : DBObject
    {
        public string Name { get; internal set; }
        public List<Baseline> Baselines { get; } = new List<Baseline>();
        public List<CorridorSurface> CorridorSurfaces { get; } = new List<CorridorSurface>();
    }

    public class Baseline
    {
        public ObjectId AlignmentId { get; internal set; }
    }

    public class CorridorSurface
    {
        public ObjectId SurfaceId { get; internal set; }
    }

    public abstract class Surface : DBObject
    {
        public string Name { get; internal set; }
    }

    public class TinSurface : Surface
    {
        internal readonly List<TinSurfaceTriangle> Triangulos = new List<TinSurfaceTriangle>();

        public IReadOnlyList<TinSurfaceTriangle> Triangles => Triangulos;

        // Interpola no plano do triângulo que contém o ponto em planta
        public double FindElevationAtXY(double x, double y)
        {
            foreach (var t in Triangulos)
            {
                Point3d a = t.Vertex1.Location, b = t.Vertex2.Location, c = t.Vertex3.Location;
                double det = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
                if (det == 0) continue;
                double l1 = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / det;
                double l2 = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / det;
                double l3 = 1 - l1 - l2;
                if (l1 >= -1e-9 && l2 >= -1e-9 && l3 >= -1e-9)
                    return l1 * a.Z + l2 * b.Z + l3 * c.Z;
            }
            throw new Civil.PointNotOnEntityException($"Point ({x}, {y}) is not on surface {Name}.");
        }
    }

    public class TinSurfaceTriangle
    {
        internal TinSurfaceTriangle(TinSurfaceVertex v1, TinSurfaceVertex v2, TinSurfaceVertex v3)
        {
            Vertex1 = v1; Vertex2 = v2; Vertex3 = v3;
        }

        public TinSurfaceVertex Vertex1 { get; }
        public TinSurfaceVertex Vertex2 { get; }
        public TinSurfaceVertex Vertex3 { get; }
    }

    public class TinSurfaceVertex
    {
        internal TinSurfaceVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }
}
