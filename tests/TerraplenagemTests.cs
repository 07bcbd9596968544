/*
 * Tests static helpers of ExportaEixoComDialog: splitting a lateral quadrilateral face into two
 * triangles, grouping cut and fill prisms as they are added, and measuring a TIN triangle's area.
 * The private builders make vertex lists from flat coordinate arrays, prisms whose top triangle is
 * the bottom one shifted by 10 in index, and face sets from edges, so expected contours compare by
 * set equality.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;
using static Zalravo.ExportaEixoComDialog;

namespace Zalravo.Tests
{
    public class TerraplenagemTests
    {
        /// <summary>
        /// Reads the array in triples, so 12 numbers give 4 vertices; a trailing incomplete triple
        /// is dropped.
        /// </summary>
        private static List<TinVertex> Vertices(params double[] xyz) =>
            Enumerable.Range(0, xyz.Length / 3).Select(i => new TinVertex { X = xyz[3 * i], Y = xyz[3 * i + 1], Z = xyz[3 * i + 2] }).ToList();

        // Cada face lateral liga v0 ao canto na mesma vertical; o mais alto de cada par vem primeiro
        [Fact]
        public void TriangularizarFaceParalelogramo_acha_o_canto_sobre_v0()
        {
            // v1 sits straight above v0 (x = 0) and v3 above v2 (x = 10), so each triangle starts
            // from the higher vertex of a vertical pair.
            Assert.Equal(new[] { (1, 0, 3), (3, 2, 0) },
                TriangularizarFaceParalelogramo(0, 1, 2, 3, Vertices(0, 0, 1, 0, 0, 5, 10, 0, 2, 10, 0, 6)));
            Assert.Equal(new[] { (2, 0, 1), (1, 3, 0) },
                TriangularizarFaceParalelogramo(0, 1, 2, 3, Vertices(0, 0, 1, 10, 0, 6, 0, 0, 5, 10, 0, 2)));
            Assert.Equal(new[] { (0, 3, 2), (2, 1, 3) },
                TriangularizarFaceParalelogramo(0, 1, 2, 3, Vertices(0, 0, 5, 10, 0, 2, 10, 0, 6, 0, 0, 1)));
            // All four corners share z = 1 and no two share a vertical, so the expected result is
            // a fan from v0.
            Assert.Equal(new[] { (0, 1, 2), (0, 2, 3) },
                TriangularizarFaceParalelogramo(0, 1, 2, 3, Vertices(0, 0, 1, 10, 0, 1, 10, 5, 1, 0, 5, 1)));
        }

        /// <summary>
        /// Each of the three side faces pairs a bottom edge with the matching top edge, i.e. (a, b)
        /// with (a + 10, b + 10).
        /// </summary>
        private static Prisma Prisma(string tipo, double volume, int a, int b, int c) =>
            new Prisma(0, new TinTriangle(a, b, c), new TinTriangle(a + 10, b + 10, c + 10),
                new List<Face> { new Face(a, b, a + 10, b + 10), new Face(b, c, b + 10, c + 10), new Face(a, c, a + 10, c + 10) },
                tipo, volume);

        /// <summary>
        /// Builds faces the same way as Prisma above, so an edge list matches the prisms' own
        /// faces.
        /// </summary>
        private static HashSet<Face> Faces(params (int, int)[] arestas) =>
            new HashSet<Face>(arestas.Select(x => new Face(x.Item1, x.Item2, x.Item1 + 10, x.Item2 + 10)));

        [Fact]
        public void AdicionarPrismaIncremental_cria_junta_e_mescla_grupos_do_mesmo_tipo()
        {
            var grupos = new List<GrupoPrisma>();
            AdicionarPrismaIncremental(Prisma("C", 1, 0, 1, 2), grupos);
            Assert.Single(grupos);

            // Vizinho pela aresta 1-2: entra no grupo e a face comum some do contorno
            AdicionarPrismaIncremental(Prisma("C", 2, 1, 2, 3), grupos);
            var corte = Assert.Single(grupos);
            // 1 + 2.
            Assert.Equal(3, corte.VolumeTotal);
            Assert.True(Faces((0, 1), (0, 2), (2, 3), (1, 3)).SetEquals(corte.Faces));

            // Aterro vizinho e corte afastado começam grupos novos
            AdicionarPrismaIncremental(Prisma("A", 4, 0, 1, 5), grupos);
            // Triangle 3-4-5 shares vertices but no edge with 0-1-2 or 1-2-3, and the aterro has a
            // different type.
            AdicionarPrismaIncremental(Prisma("C", 8, 3, 4, 5), grupos);
            Assert.Equal(3, grupos.Count);
            var afastado = grupos[2];

            // Vizinho dos dois cortes pelas arestas 2-3 e 3-4: os dois viram um só
            AdicionarPrismaIncremental(Prisma("C", 16, 2, 3, 4), grupos);
            Assert.Equal(2, grupos.Count);
            Assert.DoesNotContain(afastado, grupos);
            Assert.Equal(4, corte.Prismas.Count);
            // 1 + 2 + 16 + 8: the absorbed group's prism and volume move into the older group.
            Assert.Equal(27, corte.VolumeTotal);
            var contorno = Faces((0, 1), (0, 2), (1, 3), (2, 4), (4, 5), (3, 5));
            Assert.True(contorno.SetEquals(corte.Faces));

            // Rebuilding the faces from the prisms alone must give the same contour as the
            // incremental path.
            var refeito = new GrupoPrisma { Prismas = corte.Prismas };
            RemoverFacesInternas(refeito);
            Assert.True(contorno.SetEquals(refeito.Faces));
        }

        [Fact]
        public void GetTriangleArea_mede_so_a_planta()
        {
            Usuario.Abrir("{ \"superficies\": [{ \"nome\": \"T\", \"pontos\": [[0, 0, 5], [4, 0, 9], [0, 3, 1]], \"triangulos\": [[0, 1, 2]] }] }");
            using (var tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                var superficie = (TinSurface)tr.GetObject(CivilApplication.ActiveDocument.GetSurfaceIds()[0], OpenMode.ForRead);
                // Plan triangle (0,0), (4,0), (0,3) has area 4 × 3 / 2 = 6; the differing heights
                // must not count.
                Assert.Equal(6, GetTriangleArea(superficie.Triangles[0]), 9);
            }
        }
    }
}
