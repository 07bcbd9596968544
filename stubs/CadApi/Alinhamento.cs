// Stand-in for the road-design host's alignments (Autodesk.Civil.DatabaseServices.Alignment and its
// entities); not the real API. The geometry is computed from the drawing file: each entity starts where
// the previous one ends, and lines, arcs and spirals are all pieces whose curvature varies linearly
// along their length (a clothoid; constant for a line or an arc). Directions are in radians,
// anticlockwise from the X axis; curvature is positive to the left, and offsets are positive to the
// right.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum AlignmentEntityType { Line, Arc, Spiral, SpiralCurveSpiral }

    public abstract class AlignmentEntity
    {
        internal Point2d PontoInicial;
        internal double DirecaoInicial, CurvaturaInicial, CurvaturaFinal;

        public abstract AlignmentEntityType EntityType { get; }
        public double StartStation { get; internal set; }
        public double Length { get; internal set; }
        public double EndStation => StartStation + Length;
        public Point2d StartPoint => Ponto(0, out _);
        public Point2d EndPoint => Ponto(Length, out _);
        public double StartDirection { get { Ponto(0, out double d); return d; } }
        public double EndDirection { get { Ponto(Length, out double d); return d; } }

        // Ponto e direção a uma distância s do início: integra (cos, sin) da direção pela regra de
        // Simpson, em passos de no máximo 0,5
        internal virtual Point2d Ponto(double s, out double direcao)
        {
            double taxa = Length > 0 ? (CurvaturaFinal - CurvaturaInicial) / Length : 0;
            Func<double, double> teta = t => DirecaoInicial + CurvaturaInicial * t + taxa * t * t / 2;
            int n = 2 * Math.Max(1, (int)Math.Ceiling(s));
            double h = s / n, somaX = 0, somaY = 0;
            for (int i = 0; i <= n; i++)
            {
                double peso = i == 0 || i == n ? 1 : (i % 2 == 1 ? 4 : 2);
                somaX += peso * Math.Cos(teta(i * h));
                somaY += peso * Math.Sin(teta(i * h));
            }
            direcao = teta(s);
            return new Point2d(PontoInicial.X + somaX * h / 3, PontoInicial.Y + somaY * h / 3);
        }
    }

    public class AlignmentLine : AlignmentEntity
    {
        public override AlignmentEntityType EntityType => AlignmentEntityType.Line;
        public double Direction => DirecaoInicial;
    }

    public class AlignmentArc : AlignmentEntity
    {
        public override AlignmentEntityType EntityType => AlignmentEntityType.Arc;
        public double Radius => 1 / Math.Abs(CurvaturaInicial);
        public bool Clockwise => CurvaturaInicial < 0;
        public double DeflectedAngle => Length / Radius;
        public double PIStation => StartStation + Radius * Math.Tan(DeflectedAngle / 2);
        public Point2d CenterPoint => new Point2d(
            PontoInicial.X - Math.Sin(DirecaoInicial) / CurvaturaInicial,
            PontoInicial.Y + Math.Cos(DirecaoInicial) / CurvaturaInicial);
    }

    public class AlignmentSpiral : AlignmentEntity
    {
        public override AlignmentEntityType EntityType => AlignmentEntityType.Spiral;
        // 0 numa ponta em tangente, como no arquivo do desenho
        public double RadiusIn => CurvaturaInicial == 0 ? 0 : 1 / Math.Abs(CurvaturaInicial);
        public double RadiusOut => CurvaturaFinal == 0 ? 0 : 1 / Math.Abs(CurvaturaFinal);
    }

    public class AlignmentSCS : AlignmentEntity
    {
        public override AlignmentEntityType EntityType => AlignmentEntityType.SpiralCurveSpiral;
        public AlignmentSpiral SpiralIn { get; internal set; }
        public AlignmentArc Arc { get; internal set; }
        public AlignmentSpiral SpiralOut { get; internal set; }

        internal override Point2d Ponto(double s, out double direcao)
        {
            AlignmentEntity parte = s <= SpiralIn.Length ? SpiralIn : s <= SpiralIn.Length + Arc.Length ? (AlignmentEntity)Arc : SpiralOut;
            return parte.Ponto(StartStation + s - parte.StartStation, out direcao);
        }
    }

    public class Alignment : DBObject
    {
        internal readonly List<ObjectId> Perfis = new List<ObjectId>();
        internal readonly List<AlignmentEntity> Entidades = new List<AlignmentEntity>();

        public string Name { get; internal set; }
        public double StartingStation { get; internal set; }
        public double EndingStation => Entidades.Count == 0 ? StartingStation : Entidades[Entidades.Count - 1].EndStation;
        public IReadOnlyList<AlignmentEntity> Entities => Entidades;

        public ObjectIdCollection GetProfileIds() => new ObjectIdCollection(Perfis);

        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            if (station < StartingStation || station > EndingStation + 1e-9)
                throw new ArgumentOutOfRangeException(nameof(station), station, $"Station outside alignment {Name}.");
            Point2d p = PontoNaEstaca(station, out double direcao);
            easting = p.X + offset * Math.Sin(direcao);
            northing = p.Y - offset * Math.Cos(direcao);
        }

        // Estaca e afastamento da projeção do ponto: as estações onde o vetor do eixo ao ponto é
        // perpendicular à tangente; fica a mais próxima
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            Func<double, double> aoLongo = sta =>
            {
                Point2d p = PontoNaEstaca(sta, out double d);
                return (easting - p.X) * Math.Cos(d) + (northing - p.Y) * Math.Sin(d);
            };
            double melhor = double.PositiveInfinity;
            int passos = Math.Max(1, (int)Math.Ceiling(EndingStation - StartingStation));
            double passo = (EndingStation - StartingStation) / passos;
            for (int i = 0; i < passos; i++)
            {
                double a = StartingStation + i * passo, b = a + passo;
                if (aoLongo(a) < 0 || aoLongo(b) > 0) continue;
                for (int k = 0; k < 60; k++)
                {
                    double meio = (a + b) / 2;
                    if (aoLongo(meio) >= 0) a = meio; else b = meio;
                }
                Point2d p = PontoNaEstaca(a, out double d);
                double lateral = (easting - p.X) * Math.Sin(d) - (northing - p.Y) * Math.Cos(d);
                if (Math.Abs(lateral) < Math.Abs(melhor))
                {
                    melhor = lateral;
                    station = a;
                }
            }
            if (double.IsInfinity(melhor))
                throw new PointNotOnEntityException($"Point ({easting}, {northing}) does not project onto alignment {Name}.");
            offset = melhor;
        }

        private Point2d PontoNaEstaca(double station, out double direcao)
        {
            AlignmentEntity e = Entidades.FirstOrDefault(x => station <= x.EndStation) ?? Entidades[Entidades.Count - 1];
            return e.Ponto(station - e.StartStation, out direcao);
        }
    }
}
