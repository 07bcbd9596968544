/*
 * Adds a Civil 3D command that reads a user's choices from a selection dialog and exports an
 * alignment to JSON, along with its ground and design profile elevations and two TIN surfaces,
 * then estimates cut and fill volumes between those surfaces. Axis rows come from stations sampled
 * every 5 units plus the key points of each alignment entity. They are pruned along tangents,
 * deduplicated by station and sorted before writing. Each surface is written as an indexed mesh
 * built by AddVertex, which needs a fresh map and a zero counter for each mesh. Each design
 * triangle then becomes a vertical prism reaching the ground, and AdicionarPrismaIncremental
 * merges prisms that share a side face into groups whose boundary GrupoPrisma keeps by toggling
 * faces. Groups with volume above 2.0 become closed meshes, named in the order of the alignment
 * station nearest their centroid; a second command reports the coordinate system name stored in
 * the drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
    using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;


// Exporta dados do Eixo na geometria da estrada
[assembly: CommandClass(typeof(Zalravo.ExportaEixoComDialog))]
namespace Zalravo
{
    /// <summary>
    /// The nested types below are the shapes that Newtonsoft.Json serializes, with public
    /// properties becoming JSON keys, together with the prism grouping helpers used by the export
    /// command.
    /// </summary>
    public class ExportaEixoComDialog
    {
        
        /// <summary>
        /// Runs the whole export in one pass. It reads the dialog choices, builds the axis rows and
        /// segment records, writes the axis file, writes both surface meshes, and then builds and
        /// writes the cut and fill solids. Every output path derives from the single path chosen in
        /// the dialog.
        /// </summary>
        [CommandMethod("Zalravo")]
        public void ExecutarExportacao()
        {
            // Both documents are the active ones; the editor taken here is used later for progress
            // messages and the baseline count.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; 
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            // The whole export runs inside this using block, so the dialog is disposed only after
            // every file has been written.
            using (SelecaoDialog dlg = new SelecaoDialog(civilDoc))
            {
                // ShowModalDialog blocks until the form closes; any result other than OK ends the
                // command before anything is read or written.
                var result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
                if (result != DialogResult.OK) return;
            

            // Obtém os valores inseridos pelo usuário
            var alinhamento = dlg.AlinhamentoSelecionado;
            var perfilTerreno = dlg.PerfilTerreno;
            var perfilProjeto = dlg.PerfilProjeto;
            var superficieProjeto = dlg.SuperficieProjeto;
            var superficieTerreno = dlg.SuperficieTerreno;
            var corredor = dlg.CorredorProjeto;
            // Every "n+rest" label below divides by this value and takes the remainder by it, so
            // it must be positive for labels and their parsing in EstacaParaMetros to be
            // meaningful.
            double distanciaEstacas = dlg.distanciaEstacas;
            // This path names the axis file; the three other outputs reuse it with a suffix
            // inserted before the extension.
            string caminho = dlg.CaminhoArquivo;


                // eixo gets one row per sampled station and per geometry key point. Rows are
                // dictionaries, so only key points carry a PN entry and tangent start rows carry
                // none. segs gets one summary record per handled alignment entity.
                List<Dictionary<string, object>> eixo = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> segs = new List<Dictionary<string, object>>();

                double start = alinhamento.StartingStation;
                double end = alinhamento.EndingStation;
                // The sampling step is fixed at 5 drawing units, independent of distanciaEstacas.
                // With start 0 and end 102 the samples stop at 100, and the end station appears
                // only if the last entity adds an end row; a tangent adds only its start.
                double step = 5;

                for (double sta = start; sta <= end; sta += step)
                {
                    double x = 0, y = 0;
                    // Offset 0 puts the point on the alignment itself; x and y come back through
                    // the ref parameters.
                    alinhamento.PointLocation(sta, 0, ref x, ref y);
                    double cota_greide = 0;
                    // Ground level is read only where the station falls inside the profile's
                    // extent, reckoned from the profile's own start. Elsewhere it stays 0, and the
                    // first row is patched after sorting.
                    if ((perfilTerreno.Length + perfilTerreno.StartingStation) >= sta && sta > perfilTerreno.StartingStation)
                        cota_greide = Math.Round(perfilTerreno.ElevationAt(sta), 2);

                    double perfil = 0;
                    // The design profile uses the same extent check. In the row below the design
                    // value is stored under "greide" and the ground value under "perfil".
                    if ((perfilProjeto.Length + perfilProjeto.StartingStation) >= sta && sta > perfilProjeto.StartingStation)
                        perfil = Math.Round(perfilProjeto.ElevationAt(sta), 2);

                    // With distanciaEstacas 20 and sta 1235, numEst is 61 and distRest is 15,
                    // giving "61+15.00". The 00.00 format pads the remainder to two integer digits
                    // and two decimals using the current culture, which is the same culture
                    // EstacaParaMetros parses with.
                    int numEst = (int)(sta / distanciaEstacas);
                    double distRest = sta % distanciaEstacas;
                    string estaca = $"{numEst}+{distRest:00.00}";

                    // station keeps the raw accumulated value here, while key-point rows round
                    // theirs to 3 decimals; the deduplication later compares these values exactly.
                    var ponto = new Dictionary<string, object>
                    {
                        { "estaca", estaca },
                        { "station", sta },
                        { "x", Math.Round(x, 3) },
                        { "y", Math.Round(y, 3) },
                        { "greide", perfil },
                        { "perfil", cota_greide }
                    };
                    eixo.Add(ponto);
                }

                // Segmentos de curva e reta
                foreach (AlignmentEntity alignEntity in alinhamento.Entities)
                {

                    switch (alignEntity.EntityType)
                    {
                        case AlignmentEntityType.Arc:
                            var arc = alignEntity as AlignmentArc;
                            // Key-point labels use the same n+rest formula as sampled rows, so a
                            // key point at a whole stake gets the same label text as a sample
                            // there would.
                            string inicio_arc = $"{(int)(arc.StartStation / distanciaEstacas)}+{(arc.StartStation % distanciaEstacas):00.00}";
                            string fim_arc = $"{(int)(arc.EndStation / distanciaEstacas)}+{(arc.EndStation % distanciaEstacas):00.00}";
            
                            
                            // The arc record holds the PI station rounded to 2 decimals, the
                            // centre point as returned by the API, length, radius, the turning
                            // side ("D" when clockwise, "E" otherwise) and unrounded start and end
                            // directions.
                            var segArc = new Dictionary<string, object>
                            {
                                { "tipo", "Circular" },
                                { "PI", Math.Round(arc.PIStation ,2) },
                                { "Centro da curva", arc.CenterPoint },
                                { "estacainicial", inicio_arc },
                                { "Desenvolvimento Total", arc.Length },
                                { "Raio", arc.Radius },
                                { "Sentido", arc.Clockwise ? "D" : "E" },
                                { "estacafinal", fim_arc },
                                { "Direction Inicial", arc.StartDirection },
                                { "Direction Final", arc.EndDirection }
                            };
                            // Key-point rows mirror the sampled rows' keys and add PN. Their
                            // elevations come from CotaNoPerfil, which returns 0 outside a
                            // profile's extent instead of calling ElevationAt there.
                            var inicioArco = new Dictionary<string, object>
                            {
                                { "estaca", inicio_arc },
                                { "station", Math.Round(arc.StartStation, 3) },
                                { "x", Math.Round(arc.StartPoint.X, 3) },
                                { "y", Math.Round(arc.StartPoint.Y, 3) },
                                { "PN", "PC" },
                                { "greide", CotaNoPerfil(perfilProjeto, arc.StartStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, arc.StartStation) }
                            };
                            var fimArco = new Dictionary<string, object>
                            {
                                { "estaca", fim_arc },
                                { "station", Math.Round(arc.EndStation, 3) },
                                { "x", Math.Round(arc.EndPoint.X, 3) },
                                { "y", Math.Round(arc.EndPoint.Y, 3) },
                                { "PN", "PT" },
                                { "greide", CotaNoPerfil(perfilProjeto, arc.EndStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, arc.EndStation) }
                            };
                            
                            eixo.Add(inicioArco);
                            eixo.Add(fimArco);
                            segs.Add(segArc);
                            break;

                        // A spiral-curve-spiral group gives one record but four key points: TS at
                        // the SpiralIn start, SC at the arc start, CS at the SpiralOut start and
                        // ST at the group end.
                        case AlignmentEntityType.SpiralCurveSpiral:
                            var scs = alignEntity as AlignmentSCS;
                            
                            // inicio_scs and inicio_espiral1 both label the group start; the
                            // record's estacainicial uses the first and the TS row uses the
                            // second.
                            string inicio_scs = $"{(int)(scs.StartStation / distanciaEstacas)}+{(scs.StartStation % distanciaEstacas):00.00}";
                            string inicio_espiral1 = $"{(int)(scs.SpiralIn.StartStation / distanciaEstacas)}+{(scs.SpiralIn.StartStation % distanciaEstacas):00.00}";
                            string inicio_circular = $"{(int)(scs.Arc.StartStation / distanciaEstacas)}+{(scs.Arc.StartStation % distanciaEstacas):00.00}";
                            string inicio_espiral2 = $"{(int)(scs.SpiralOut.StartStation / distanciaEstacas)}+{(scs.SpiralOut.StartStation % distanciaEstacas):00.00}";
                            string fim_scs = $"{(int)(scs.EndStation / distanciaEstacas)}+{(scs.EndStation % distanciaEstacas):00.00}";
            
                            // The turning side is taken from the middle arc alone, and the arc's
                            // deflection is converted from radians to degrees. Each part's start
                            // label and length are kept separately.
                            var segScs = new Dictionary<string, object>
                            {
                                { "tipo", "SCS" },
                                { "estacainicial", inicio_scs },
                                { "Desenvolvimento Total", scs.Length },
                                { "Sentido", scs.Arc.Clockwise ? "D" : "E" },
                                { "Estaca inicial (Espiral 1)", inicio_espiral1 },
                                { "Desenvolvimento (Espiral 1)", scs.SpiralIn.Length },
                                { "Estaca inicial (circular)", inicio_circular },
                                { "Desenvolvimento (circular)", scs.Arc.Length },
                                { "Raio", scs.Arc.Radius },
                                { "Deflexão (circular)", scs.Arc.DeflectedAngle * 180 / Math.PI },
                                { "Estaca inicial (Espiral 2)", inicio_espiral2 },
                                { "Desenvolvimento (Espiral 2)", scs.SpiralOut.Length },
                                { "estacafinal", fim_scs },
                                { "Direction Inicial", scs.SpiralIn.StartDirection },
                                { "Direction Final", scs.SpiralOut.EndDirection }
                            };
                            var inicioSCS = new Dictionary<string, object>
                            {
                                { "estaca", inicio_espiral1 },
                                { "station", Math.Round(scs.SpiralIn.StartStation, 3) },
                                { "x", Math.Round(scs.SpiralIn.StartPoint.X, 3) },
                                { "y", Math.Round(scs.SpiralIn.StartPoint.Y, 3) },
                                { "PN", "TS" },
                                { "greide", CotaNoPerfil(perfilProjeto, scs.SpiralIn.StartStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, scs.SpiralIn.StartStation) }
                            };
                            var inicioArc = new Dictionary<string, object>
                            {
                                { "estaca", inicio_circular },
                                { "station", Math.Round(scs.Arc.StartStation, 3) },
                                { "x", Math.Round(scs.Arc.StartPoint.X, 3) },
                                { "y", Math.Round(scs.Arc.StartPoint.Y, 3) },
                                { "PN", "SC" },
                                { "greide", CotaNoPerfil(perfilProjeto, scs.Arc.StartStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, scs.Arc.StartStation) }
                            };
                            var inicioSpiral = new Dictionary<string, object>
                            {
                                { "estaca", inicio_espiral2 },
                                { "station", Math.Round(scs.SpiralOut.StartStation, 3) },
                                { "x", Math.Round(scs.SpiralOut.StartPoint.X, 3) },
                                { "y", Math.Round(scs.SpiralOut.StartPoint.Y, 3) },
                                { "PN", "CS" },
                                { "greide", CotaNoPerfil(perfilProjeto, scs.SpiralOut.StartStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, scs.SpiralOut.StartStation) }
                            };
                            // The ST row takes its label and station from scs.EndStation, but its
                            // elevations and coordinates from the end of SpiralOut.
                            var fimSCS = new Dictionary<string, object>
                            {
                                { "estaca", fim_scs },
                                { "station", Math.Round(scs.EndStation, 3) },
                                { "x", Math.Round(scs.SpiralOut.EndPoint.X, 3) },
                                { "y", Math.Round(scs.SpiralOut.EndPoint.Y, 3) },
                                { "PN", "ST" },
                                { "greide", CotaNoPerfil(perfilProjeto, scs.SpiralOut.EndStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, scs.SpiralOut.EndStation) }
                            };
                            eixo.Add(inicioSCS);
                            eixo.Add(inicioArc);
                            eixo.Add(inicioSpiral);
                            eixo.Add(fimSCS);
                            segs.Add(segScs);
                            break;
                            
                            
                        // A lone spiral gets TS and ST rows whether it enters or leaves a curve;
                        // its record keeps both radii as returned by the API.
                        case AlignmentEntityType.Spiral:
                            var spiral = alignEntity as AlignmentSpiral;
                            string inicio_espiral = $"{(int)(spiral.StartStation / distanciaEstacas)}+{(spiral.StartStation % distanciaEstacas):00.00}";
                            string fim_espiral = $"{(int)(spiral.EndStation / distanciaEstacas)}+{(spiral.EndStation % distanciaEstacas):00.00}";

                            var segSpiral = new Dictionary<string, object>
                            {
                                { "tipo", "Espiral" },
                                { "estacainicial", inicio_espiral },
                                { "Desenvolvimento Total", spiral.Length },
                                { "Raio Inicial", spiral.RadiusIn },
                                { "Raio Final", spiral.RadiusOut },
                                { "estacafinal", fim_espiral },
                                { "Direction Inicial", spiral.StartDirection },
                                { "Direction Final", spiral.EndDirection }
                            };


                            var inicioSpirall = new Dictionary<string, object>
                            {
                                { "estaca", inicio_espiral },
                                { "station", Math.Round(spiral.StartStation, 3) },
                                { "x", Math.Round(spiral.StartPoint.X, 3) },
                                { "y", Math.Round(spiral.StartPoint.Y, 3) },
                                { "PN", "TS" },
                                { "greide", CotaNoPerfil(perfilProjeto, spiral.StartStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, spiral.StartStation) }
                            };
                            var fimSpiral = new Dictionary<string, object>
                            {
                                { "estaca", fim_espiral },
                                { "station", Math.Round(spiral.EndStation, 3) },
                                { "x", Math.Round(spiral.EndPoint.X, 3) },
                                { "y", Math.Round(spiral.EndPoint.Y, 3) },
                                { "PN", "ST" },
                                { "greide", CotaNoPerfil(perfilProjeto, spiral.EndStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, spiral.EndStation) }
                            };
                            eixo.Add(inicioSpirall);
                            eixo.Add(fimSpiral);
                            segs.Add(segSpiral);
                            break;

                        // A tangent contributes only its start row, with no PN key. It then prunes
                        // sampled rows inside it so that its interior keeps one row per whole
                        // stake.
                        case AlignmentEntityType.Line:
                            var line = alignEntity as AlignmentLine;
                            string inicio_line = $"{(int)(line.StartStation / distanciaEstacas)}+{(line.StartStation % distanciaEstacas):00.00}";
                            string fim_line = $"{(int)(line.EndStation / distanciaEstacas)}+{(line.EndStation % distanciaEstacas):00.00}";

                            var segLine = new Dictionary<string, object>
                            {
                                { "tipo", "Tangente" },
                                { "estacainicial", inicio_line },
                                { "Desenvolvimento Total", line.Length },
                                { "estacafinal", fim_line },
                                { "Direction", line.Direction }
                            };
                            
                            var inicioLine = new Dictionary<string, object>
                            {
                                { "estaca", inicio_line },
                                { "station", Math.Round(line.StartStation, 3) },
                                { "x", Math.Round(line.StartPoint.X, 3) },
                                { "y", Math.Round(line.StartPoint.Y, 3) },
                                { "greide", CotaNoPerfil(perfilProjeto, line.StartStation) },
                                { "perfil", CotaNoPerfil(perfilTerreno, line.StartStation) }
                            };
                            eixo.Add(inicioLine);
                            segs.Add(segLine);
                            // est_ini is the first whole stake after the tangent start and est_fim
                            // is the stake at or before its end, so only stakes with a full
                            // interval inside the tangent are pruned. With distanciaEstacas 20 and
                            // a tangent from 0 to 100, e runs from 1 to 4. Row 1+00.00 is kept
                            // while 1+05.00, 1+10.00 and 1+15.00 are removed, and so on up to
                            // stake 4. The samples 0+05.00 to 0+15.00 and those from stake 5 on
                            // are left untouched.
                            int est_ini = (int)(Math.Floor(line.StartStation / distanciaEstacas) + 1);
                            int est_fim = (int)Math.Floor(line.EndStation / distanciaEstacas);
                            for (int e = est_ini; e < est_fim; e++)
                            {
                                // The first search finds the whole-stake row e+00.00, and the
                                // second searches only after it, so that row survives. If no such
                                // row exists, prox is -1 and the second search starts at index 0,
                                // so every row labelled e+ is removed. StartsWith on "6+" does not
                                // match "16+", so only this stake's labels are hit.
                                int prox = eixo.FindIndex(p => p["estaca"].ToString().StartsWith($"{e}+{0:00.00}"));
                                prox = eixo.FindIndex(prox+1, p => p["estaca"].ToString().StartsWith($"{e}+"));
                                while (prox != -1)
                                {
                                    // RemoveAt shifts later rows down by one, so the next search
                                    // restarts at the same index rather than at prox+1.
                                    eixo.RemoveAt(prox);
                                    prox = eixo.FindIndex(prox, p => p["estaca"].ToString().StartsWith($"{e}+"));
                                }
                            }
                            break;
                    }
                }

                // Records are sorted by their start label converted back to a distance, because
                // comparing the label text would put "10+00.00" before "9+00.00".
                segs.Sort((a, b) =>
                {
                    double estA = EstacaParaMetros(a["estacainicial"]?.ToString(), distanciaEstacas);
                    double estB = EstacaParaMetros(b["estacainicial"]?.ToString(), distanciaEstacas);
                    return estA.CompareTo(estB);
                });

                // GroupBy compares the boxed station doubles by value and keeps groups in order of
                // first appearance, so the first row added wins. Sampled rows are added before key
                // points. With start 0, an arc starting at 40 coincides with a sample, so the kept
                // row is the sampled one and the PC label is lost.
                var eixoSemDuplicados = eixo
                .GroupBy(item => item["station"])   // Agrupa pelo campo "station"
                .Select(group => group.First())     // Seleciona o primeiro item de cada grupo
                .ToList();
                
                eixoSemDuplicados.Sort((a, b) =>
                {
                    double estA = Convert.ToDouble(a["station"], System.Globalization.CultureInfo.InvariantCulture);
                    double estB = Convert.ToDouble(b["station"], System.Globalization.CultureInfo.InvariantCulture);
                    return estA.CompareTo(estB);
                });

            // jsonData receives the design surface mesh and terr the ground surface mesh. Each has
            // its own vertex list, so indices in one mean nothing in the other.
            TinJson jsonData = new TinJson();
            TinJson terr = new TinJson();
            // Everything up to the final Commit runs in this transaction. If any step throws,
            // including a file write, the using block disposes it without committing.
            Transaction tr = acCurDb.TransactionManager.StartTransaction();
            using (tr)
            {
                // Iterar a superfície e descarregar os triângulos da mesma
                TinSurface surfaceCorr = superficieProjeto as TinSurface;
                // vertexMap and index belong together to one mesh: index must start at 0 with an
                // empty vertex list so that the returned indices match list positions.
                Dictionary<string, int> vertexMap = new Dictionary<string, int>();
                int index = 0;
                // Each corner is mapped to a shared index, so a corner common to several triangles
                // is stored only once.
                foreach (TinSurfaceTriangle tri in surfaceCorr.Triangles)
                {
                    int i1 = AddVertex(tri.Vertex1.Location, jsonData.Vertices, vertexMap, ref index);
                    int i2 = AddVertex(tri.Vertex2.Location, jsonData.Vertices, vertexMap, ref index);
                    int i3 = AddVertex(tri.Vertex3.Location, jsonData.Vertices, vertexMap, ref index);
                    jsonData.Triangles.Add(new TinTriangle(i1, i2, i3));
                }
                // Indexes 0 and 1 are both read, so the axis must hold at least two rows here. A
                // first row at or before a profile's start got 0 and copies the second row's
                // value; a genuine elevation of exactly 0 is treated the same way.
                if (double.Parse(eixoSemDuplicados[0]["greide"].ToString()) == 0.0)
                {
                    eixoSemDuplicados[0]["greide"] = eixoSemDuplicados[1]["greide"];
                }
                if (double.Parse(eixoSemDuplicados[0]["perfil"].ToString()) == 0.0)
                {
                    eixoSemDuplicados[0]["perfil"] = eixoSemDuplicados[1]["perfil"];
                }
                // The anonymous object's property names become the top-level JSON keys, and each
                // axis row serializes as an object keyed by its dictionary entries.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    alinhamento = alinhamento.Name,
                    distancia_entre_estacas = distanciaEstacas,
                    eixo = eixoSemDuplicados,
                    segmentos = segs
                }, Newtonsoft.Json.Formatting.Indented);
                // Salvar o JSON em um arquivo
                System.IO.File.WriteAllText(caminho, json);
                

                json = Newtonsoft.Json.JsonConvert.SerializeObject(new { Corredor = jsonData }, Newtonsoft.Json.Formatting.Indented);
                // partes holds the path without its extension and the extension without its dot.
                // So "eixo.json" yields "eixo - Corredor.json", "eixo - MDT.json" and "eixo -
                // Cortes e Aterros.json"; a path with no extension gives an empty second part and
                // names ending in a dot.
                string[] partes = { System.IO.Path.ChangeExtension(caminho, null), System.IO.Path.GetExtension(caminho).TrimStart('.') };
                System.IO.File.WriteAllText($"{partes[0]} - Corredor.{partes[1]}", json);

                // MDT
                TinSurface surfaceMDT= superficieTerreno as TinSurface;
                // A fresh map and counter make the ground mesh's indices start at 0 in
                // terr.Vertices.
                vertexMap = new Dictionary<string, int>();
                index = 0;
                foreach (TinSurfaceTriangle tri in surfaceMDT.Triangles)
                {
                    int i1 = AddVertex(tri.Vertex1.Location, terr.Vertices, vertexMap, ref index);
                    int i2 = AddVertex(tri.Vertex2.Location, terr.Vertices, vertexMap, ref index);
                    int i3 = AddVertex(tri.Vertex3.Location, terr.Vertices, vertexMap, ref index);
                    terr.Triangles.Add(new TinTriangle(i1, i2, i3));
                }
                json = Newtonsoft.Json.JsonConvert.SerializeObject(new { MDT = terr }, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText($"{partes[0]} - MDT.{partes[1]}", json);


                // ===================================================================
                // === Segundo json (Cortes,Zero e Aterro ===
                // ===================================================================
                Dictionary<string, int> vertexMapCorte = new Dictionary<string, int>();
                // corte holds every prism vertex from this pass, design and ground alike, in one
                // deduplicated list. Deduplication is what gives adjacent prisms shared vertex
                // indices and therefore equal side faces, and the grouping depends on that.
                int indexCorte = 0;
                PrismaJson corte = new PrismaJson ();
                // Cut and fill prisms are numbered by separate counters, so the same Id can appear
                // in both types.
                int numCortes = 0, numAterros = 0;
                // grupos holds the connected regions of prisms built so far and is updated after
                // every new prism.
                var grupos = new List<GrupoPrisma>();
                
                // Design triangles are read again in the same order as in the export above, but
                // their vertices go into the separate corte list.
                foreach (TinSurfaceTriangle tri in surfaceCorr.Triangles)
                {
                try
                {
                    // Cut or fill is decided for each triangle by comparing the mean height of its
                    // three design vertices with the mean ground height beneath them.
                    double cotaProj = (tri.Vertex1.Location.Z + tri.Vertex2.Location.Z + tri.Vertex3.Location.Z) / 3.0;

                    // FindElevationAtXY throws PointNotOnEntityException where the ground surface
                    // does not cover the point. All three lookups run before any vertex is added,
                    // so a failing triangle leaves nothing in corte and is skipped by the catch
                    // below.
                    double cotaTerr1 = surfaceMDT.FindElevationAtXY(tri.Vertex1.Location.X, tri.Vertex1.Location.Y);
                    double cotaTerr2 = surfaceMDT.FindElevationAtXY(tri.Vertex2.Location.X, tri.Vertex2.Location.Y);
                    double cotaTerr3 = surfaceMDT.FindElevationAtXY(tri.Vertex3.Location.X, tri.Vertex3.Location.Y);
                    double cotaTerr = (cotaTerr1 + cotaTerr2 + cotaTerr3) / 3.0;

                    // Cria vertices
                    int v0 = AddVertex(tri.Vertex1.Location, corte.Vertices, vertexMapCorte, ref indexCorte);
                    int v1 = AddVertex(tri.Vertex2.Location, corte.Vertices, vertexMapCorte, ref indexCorte);
                    int v2 = AddVertex(tri.Vertex3.Location, corte.Vertices, vertexMapCorte, ref indexCorte);
                    // v3 to v5 are the ground points with the same XY as v0 to v2. When a ground
                    // height equals the design height, the key matches and the pair collapses to
                    // one index.
                    int v3 = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(tri.Vertex1.Location.X, tri.Vertex1.Location.Y, cotaTerr1), corte.Vertices, vertexMapCorte, ref indexCorte);
                    int v4 = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(tri.Vertex2.Location.X, tri.Vertex2.Location.Y, cotaTerr2), corte.Vertices, vertexMapCorte, ref indexCorte);
                    int v5 = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(tri.Vertex3.Location.X, tri.Vertex3.Location.Y, cotaTerr3), corte.Vertices, vertexMapCorte, ref indexCorte);


                    // Equal means create no prism, but the six vertices already added stay in
                    // corte.Vertices.
                    if (cotaTerr > cotaProj)
                    {
                        // Corte: terreno acima do projeto
                        numCortes++; 
                        // Each side face pairs one design edge with the ground edge beneath it.
                        // Face sorts its indices, so the neighbouring triangle across that edge
                        // produces an equal Face.
                        var faces= new List<Face>();
                        faces.Add(new Face(v0, v1, v3, v4));  // face lateral
                        faces.Add(new Face(v1, v2, v4, v5));  // face lateral
                        faces.Add(new Face(v0, v2, v3, v5));  // face lateral
                        // Volume is plan area times the difference of the mean heights. With plan
                        // area 10, ground mean 101.5 and design mean 100.0, the cut is 15.000. For
                        // a cut the design triangle is the base and the ground triangle the top.
                        Prisma prismaC = new Prisma(numCortes, new TinTriangle(v0, v1, v2), new TinTriangle(v3, v4, v5), faces, "C", Math.Round(GetTriangleArea(tri) * (cotaTerr - cotaProj), 3));
                        corte.Prismas.Add(prismaC);
                        AdicionarPrismaIncremental(prismaC, grupos);
                       
                    }
                    else if (cotaTerr < cotaProj)
                    {
                        // Aterro: terreno abaixo do projeto
                        numAterros++; 
                        var faces = new List<Face>();
                        faces.Add(new Face(v0, v1, v3, v4));  // face lateral
                        faces.Add(new Face(v1, v2, v4, v5));  // face lateral
                        faces.Add(new Face(v0, v2, v3, v5));  // face lateral
                        
                        // For a fill the roles swap: the ground triangle is the base, the design
                        // triangle is the top, and the height is design minus ground.
                        Prisma prismaA = new Prisma(numAterros, new TinTriangle(v3, v4, v5),  new TinTriangle(v0, v1, v2), faces, "A", Math.Round(GetTriangleArea(tri) * (cotaProj - cotaTerr), 3));
                        corte.Prismas.Add(prismaA);
                        AdicionarPrismaIncremental(prismaA, grupos);
                          
                    }
                    // The check runs after every triangle whether or not it added a prism, so the
                    // count can stay on a multiple of 1000 across several triangles and repeat the
                    // message. The message shows the prism count plus one against the total
                    // triangle count.
                    if (corte.Prismas.Count % 1000 == 0)
                    {   
                        string time = DateTime.Now.ToString("HH:mm:ss");
                        ed.WriteMessage($"\nTriângulo {corte.Prismas.Count+1} of {surfaceCorr.Triangles.Count}... {time}");
                        System.Windows.Forms.Application.DoEvents();     // Deixa aberto a tela de comandos, para as mensagens serem respondidas na hora.
                        
                    }
                }
                catch (Autodesk.Civil.PointNotOnEntityException)
                {
                    // A triangle outside the ground surface adds no prism and contributes no
                    // volume.
                    Console.WriteLine("Not found");
                }
                }

                // resultado gets one closed mesh for each group whose total volume exceeds 2.0;
                // smaller groups are left out of the output entirely.
                var resultado= new List<Terrapleno>();
                foreach (var grupo in grupos)
                {
                     if (grupo.VolumeTotal > 2.0)
                        {
                            // Each region gets its own vertex list and map, so its face indices
                            // start at 0 and refer only to tp.Vertices. Coordinates are copied
                            // from corte, where they are already rounded.
                            var tp = new Terrapleno(grupo.Tipo, grupo.VolumeTotal);
                            int tpIndex = 0;
                            Dictionary<string, int> tpMap = new Dictionary<string, int>();

                            // grupo.Faces holds only boundary side faces, because faces shared by
                            // two prisms of the group cancelled out; each one is split into two
                            // triangles.
                            foreach (var face in grupo.Faces)
                            {
                                if (face.Vertices.Length == 4)
                                {
                                    // The four indices come sorted by corte index rather than
                                    // around the quadrilateral, so A, B, C and D carry no
                                    // geometric order; TriangularizarFaceParalelogramo works out
                                    // which of them pair vertically.
                                    int A = AddVertex(
                                        new Autodesk.AutoCAD.Geometry.Point3d(
                                            corte.Vertices[face.Vertices[0]].X,
                                            corte.Vertices[face.Vertices[0]].Y,
                                            corte.Vertices[face.Vertices[0]].Z),
                                        tp.Vertices, tpMap, ref tpIndex);

                                    int B = AddVertex(
                                        new Autodesk.AutoCAD.Geometry.Point3d(
                                            corte.Vertices[face.Vertices[1]].X,
                                            corte.Vertices[face.Vertices[1]].Y,
                                            corte.Vertices[face.Vertices[1]].Z),
                                        tp.Vertices, tpMap, ref tpIndex);

                                    int C = AddVertex(
                                        new Autodesk.AutoCAD.Geometry.Point3d(
                                            corte.Vertices[face.Vertices[2]].X,
                                            corte.Vertices[face.Vertices[2]].Y,
                                            corte.Vertices[face.Vertices[2]].Z),
                                        tp.Vertices, tpMap, ref tpIndex);

                                    int D = AddVertex(
                                        new Autodesk.AutoCAD.Geometry.Point3d(
                                            corte.Vertices[face.Vertices[3]].X,
                                            corte.Vertices[face.Vertices[3]].Y,
                                            corte.Vertices[face.Vertices[3]].Z),
                                        tp.Vertices, tpMap, ref tpIndex);
                                    // Decide a diagonal correta evitando triângulos degenerados
                                    var triangulos = TriangularizarFaceParalelogramo(A, B, C, D, tp.Vertices);

                                    foreach (var tri in triangulos)
                                    {
                                        tp.Faces.Add(new TinTriangle(tri.Item1, tri.Item2, tri.Item3));
                                    }
                                }
                                
                            }
                            
                            // Base and top triangles are added for every prism in the group; they
                            // form the region's lower and upper skin between the side walls.
                            foreach (var prisma in grupo.Prismas)
                            {
                                // base: fechar a face A B C
                                int A = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(corte.Vertices[prisma.Base.V1].X,corte.Vertices[prisma.Base.V1].Y,corte.Vertices[prisma.Base.V1].Z),tp.Vertices, tpMap, ref tpIndex);
                                int B = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(corte.Vertices[prisma.Base.V2].X,corte.Vertices[prisma.Base.V2].Y,corte.Vertices[prisma.Base.V2].Z),tp.Vertices, tpMap, ref tpIndex);
                                int C = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(corte.Vertices[prisma.Base.V3].X,corte.Vertices[prisma.Base.V3].Y,corte.Vertices[prisma.Base.V3].Z),tp.Vertices, tpMap, ref tpIndex);
                                tp.Faces.Add(new TinTriangle(A, B, C));

                                // topo: fechar a face 3 4 5
                                A = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(corte.Vertices[prisma.Topo.V1].X,corte.Vertices[prisma.Topo.V1].Y,corte.Vertices[prisma.Topo.V1].Z),tp.Vertices, tpMap, ref tpIndex);
                                B = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(corte.Vertices[prisma.Topo.V2].X,corte.Vertices[prisma.Topo.V2].Y,corte.Vertices[prisma.Topo.V2].Z),tp.Vertices, tpMap, ref tpIndex);
                                C = AddVertex(new Autodesk.AutoCAD.Geometry.Point3d(corte.Vertices[prisma.Topo.V3].X,corte.Vertices[prisma.Topo.V3].Y,corte.Vertices[prisma.Topo.V3].Z),tp.Vertices, tpMap, ref tpIndex);
                                tp.Faces.Add(new TinTriangle(A, B, C));
                            }

                            resultado.Add(tp);
                            // Rounding happens after tp has taken the unrounded total, so the
                            // serialized region Volume keeps full precision.
                            grupo.VolumeTotal = Math.Round(grupo.VolumeTotal, 3);
                        }
                }
                
                // The corridor's baseline count is written to the command line with no label and
                // no newline.
                int totalBaselines = corredor.Baselines.Count;
                ed.WriteMessage(totalBaselines.ToString());

                foreach (var region in resultado)
                {
                    // Filtrar vértices usados nas faces
                    var usedIndices = region.Faces.SelectMany(f => new[] { f.V1, f.V2, f.V3 }).Distinct();

                    // Distinct vertices referenced by faces are averaged, so a vertex shared by
                    // many triangles counts only once in the centroid.
                    var usedVertices = usedIndices.Select(idx => region.Vertices[idx]).ToList();

                    // A region with no faces keeps EstacaRepresentativa at its default of 0 and
                    // therefore sorts first.
                    if (usedVertices.Count == 0) continue;
                    // Calcular centroide
                    var centro = new Autodesk.AutoCAD.Geometry.Point3d(
                    usedVertices.Average(p => p.X),
                    usedVertices.Average(p => p.Y),
                    usedVertices.Average(p => p.Z));

                    double sta = 0.0, off = 0.0;
                    // StationOffset projects the centroid onto the alignment; only the station is
                    // kept and the offset is discarded.
                    alinhamento.StationOffset(centro.X, centro.Y, ref sta, ref off);

                    region.EstacaRepresentativa = Math.Round(sta, 3);
                }

                // Ordenar regiões por estaca
                resultado.Sort((a, b) => a.EstacaRepresentativa.CompareTo(b.EstacaRepresentativa));

                // Cuts and fills are numbered separately in station order, so the first cut along
                // the alignment is "Corte 1" even if a fill comes before it.
                int contCorte = 1;
                int contAterro = 1;

                foreach (var region in resultado)
                {
                    if (region.Tipo == "C")
                        region.Nome = $"Corte {contCorte++}";
                    else
                        region.Nome = $"Aterro {contAterro++}";
                }

                // Regions are written already sorted and named, under the key Terraplenos.
                json = Newtonsoft.Json.JsonConvert.SerializeObject(new { Terraplenos = resultado }, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText($"{partes[0]} - Cortes e Aterros.{partes[1]}", json);
                // Commit is reached only after all four files have been written.
                tr.Commit();
            }
            }
        }
        
        // Função para triangularizar uma face quadrilátera em paralelogramo ou losango
        public static List<(int,int,int)> TriangularizarFaceParalelogramo(int v0, int v1, int v2, int v3, List<TinVertex> vertices)
        {
            // Coordenadas
            var p0 = vertices[v0];
            // Vertical edges are found by matching XY with p0 within 1e-6, because the sorted Face
            // indices give no geometric order. The checks run in the order p1, p2, p3, and only
            // the first match is used.
            var p1 = vertices[v1];
            var p2 = vertices[v2];
            var p3 = vertices[v3];

            // Verifica se U1 == U0
            if (Math.Abs(p1.X - p0.X) < 1e-6 && Math.Abs(p1.Y - p0.Y) < 1e-6)
            {
                (int a, int b) = p0.Z > p1.Z ? (v0, v1) : (v1, v0);
                (int c, int d) = p2.Z > p3.Z ? (v2, v3) : (v3, v2);
                // Here v0-v1 is one vertical edge and v2-v3 the other. Each pair is ordered high
                // first, and the triangles (a,b,c) and (c,d,b) split the face along the diagonal
                // from the low end of the first edge to the high end of the second. With indices
                // 4, 5, 8, 9, where 4 is above 5 and 8 is above 9, this gives (4,5,8) and (8,9,5).
                return new List<(int, int, int)>
                {
                    (a, b, c),
                    (c, d, b)
                };
            }
            // Verifica se U2 == U0
            else if (Math.Abs(p2.X - p0.X) < 1e-6 && Math.Abs(p2.Y - p0.Y) < 1e-6)
            {
                (int a, int b) = p0.Z > p2.Z ? (v0, v2) : (v2, v0);
                (int c, int d) = p1.Z > p3.Z ? (v1, v3) : (v3, v1);
                // Same split, with v0-v2 and v1-v3 as the vertical edges.
                return new List<(int, int, int)>
                {
                    (a, b, c),
                    (c, d, b)
                };
            }
            // Verifica se U3 == U0
            else if (Math.Abs(p3.X - p0.X) < 1e-6 && Math.Abs(p3.Y - p0.Y) < 1e-6)
            {
                (int a, int b) = p0.Z > p3.Z ? (v0, v3) : (v3, v0);
                (int c, int d) = p2.Z > p1.Z ? (v2, v1) : (v1, v2);
                // Same split, with v0-v3 and v2-v1 as the vertical edges.
                return new List<(int, int, int)>
                {
                    (a, b, c),
                    (c, d, b)
                };
            }
            // Caso padrão modelo:
            // v0 com v1
            // v2 com v3
            else
            {
                // If nothing shares p0's XY, the face is fanned from v0 in index order, which
                // assumes v0, v1, v2, v3 run around the quadrilateral.
                return new List<(int, int, int)>
                {
                    (v0, v1, v2),
                    (v0, v2, v3)
                };
            }
        }

        // Classe auxiliar para manter volume e partes
        public class GrupoPrisma
        {
            /// <summary>
            /// Faces is the group's current boundary: the side faces held by exactly one of its
            /// prisms, kept up to date by AdicionarPrisma.
            /// </summary>
            public List<Face> Faces { get; set; } = new List<Face>();
            public List<Prisma> Prismas { get; set; } = new List<Prisma>();
            public string Tipo { get; set; }
            /// <summary>
            /// VolumeTotal is the running sum of member prism volumes; a merge re-adds the absorbed
            /// prisms, so their volume moves with them.
            /// </summary>
            public double VolumeTotal { get; set; }
            public string Nome { get; set; } // Ex: "Corte 1"
            public double EstacaRepresentativa { get; set; }

            /// <summary>
            /// Adds a prism and toggles each of its side faces. A face not yet present joins the
            /// boundary, while a face already present was shared with a neighbour and is removed.
            /// Contains and Remove use Face.Equals, so faces compare by sorted vertex indices, and
            /// each call scans the whole list.
            /// </summary>
            public void AdicionarPrisma(Prisma p)
            {
                Prismas.Add(p);
                VolumeTotal += p.Volume;
                foreach (var face in p.Faces)
                {
                    // Face compartilhada entre prismas é interna e sai do contorno
                    if (!Faces.Contains(face))
                        Faces.Add(face);
                    else
                        Faces.Remove(face);
                }
            }
            
        }

        /// <summary>
        /// Finds the same-type groups whose boundary already holds one of the new prism's side
        /// faces and joins the prism to them. A triangle has three side faces, so it can touch at
        /// most three groups, and the search stops once three are found. Cut and fill prisms never
        /// share a group, because only groups with a matching Tipo are checked.
        /// </summary>
        public static void AdicionarPrismaIncremental(Prisma novoPrisma, List<GrupoPrisma> grupos)
        {
            var mesmosGrupos = grupos.Where(g => g.Tipo == novoPrisma.Tipo).ToList();
            var afetados = new List<GrupoPrisma>();
            

            foreach (var grupo in mesmosGrupos)
            {
                foreach (var face in novoPrisma.Faces)
                {
                    if (grupo.Faces.Contains(face) && !afetados.Contains(grupo))
                        afetados.Add(grupo);
                }
                if (afetados.Count == 3)  break;
            }

            // With no touching group, the prism starts a group of its own.
            if (afetados.Count == 0)
            {
                var novoGrupo = new GrupoPrisma { Tipo = novoPrisma.Tipo };
                novoGrupo.AdicionarPrisma(novoPrisma);
                grupos.Add(novoGrupo);

            }
            else if (afetados.Count == 1)
            {
                afetados[0].AdicionarPrisma(novoPrisma);
            }
            else
            {
                // mescla grupos afetados
                var principal = afetados[0];
                // The new prism bridges several groups. It joins the first, then each other
                // group's prisms are re-added one by one so that their shared faces cancel on the
                // boundary, and the emptied group is removed from grupos. A prism of volume 1
                // touching groups of 10 and 4 leaves one group of 15.
                principal.AdicionarPrisma(novoPrisma);

                for (int i = 1; i < afetados.Count; i++)
                {
                    var secundario = afetados[i];
                    foreach (var p in secundario.Prismas)
                        principal.AdicionarPrisma(p);
                    

                    grupos.Remove(secundario);

                }
            }
        }

        

        /// <summary>
        /// Rebuilds Faces by counting how many member prisms hold each side face and keeping those
        /// counted once; the Dictionary relies on Face's Equals and GetHashCode overrides. When
        /// every face is shared by at most two prisms, this gives the same set that AdicionarPrisma
        /// keeps by toggling.
        /// </summary>
        public static void RemoverFacesInternas(GrupoPrisma grupo)
        {
            var contador = new Dictionary<Face, int>();

            foreach (var prisma in grupo.Prismas)
            {
                foreach (var face in prisma.Faces)
                {
                    if (contador.ContainsKey(face))
                        contador[face]++;
                    else
                        contador[face] = 1;
                }
            }

            // Remove faces repetidas (estavam entre prismas)
            grupo.Faces = contador.Where(kvp => kvp.Value == 1).Select(kvp => kvp.Key).ToList();
        }

        /// <summary>
        /// Returns the plan area: Z is dropped, so the prism volumes use horizontal area. With
        /// vertices at (0,0), (4,0) and (0,3), the cross product has length 12 and the area is 6.
        /// </summary>
        public static double GetTriangleArea(TinSurfaceTriangle tri)
        {
            var v1Pt = new Autodesk.AutoCAD.Geometry.Point3d(tri.Vertex1.Location.X, tri.Vertex1.Location.Y, 0);
            var v2Pt = new Autodesk.AutoCAD.Geometry.Point3d(tri.Vertex2.Location.X, tri.Vertex2.Location.Y, 0);
            var v3Pt = new Autodesk.AutoCAD.Geometry.Point3d(tri.Vertex3.Location.X, tri.Vertex3.Location.Y, 0);

            // Vetores para calcular área do triângulo (X Y)
            
            Autodesk.AutoCAD.Geometry.Vector3d v1 = v2Pt - v1Pt;
            Autodesk.AutoCAD.Geometry.Vector3d v2 = v3Pt - v1Pt;

            // Área = |cross(v1, v2)| / 2
            Autodesk.AutoCAD.Geometry.Vector3d cross = v1.CrossProduct(v2);
            double area = 0.5 * cross.Length;
            return area;
        }
       
        /// <summary>
        /// Deduplicates points by a string key of their full-precision coordinates. A new key
        /// appends a vertex rounded to 3 decimals and takes the next index, while a known key
        /// returns its earlier index. Points differing only past the third decimal get separate
        /// entries with identical stored coordinates.
        /// </summary>
        private int AddVertex(Autodesk.AutoCAD.Geometry.Point3d pt, List<TinVertex> list, Dictionary<string, int> map, ref int index)
        {
            string key = $"{pt.X},{pt.Y},{pt.Z}";
            if (!map.ContainsKey(key))
            {
                var v = new TinVertex
                {
                    X = Math.Round(pt.X, 3),
                    Y = Math.Round(pt.Y, 3),
                    Z = Math.Round(pt.Z, 3)
                };
                list.Add(v);
                map[key] = index++;
            }
            return map[key];
        }

        /// <summary>
        /// Reads the coordinate system name directly from the drawing database: the named object
        /// dictionary, then AECC_GEO, then the AECC_COORDINATE_SYSTEM Xrecord. Everything is opened
        /// read-only, and the command only writes messages.
        /// </summary>
        [CommandMethod("GetCoordSysFallback")]
        public void GetCoordSysFallback()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ngd = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (ngd != null && ngd.Contains("AECC_GEO"))
                {
                    var geoDict = tr.GetObject(ngd.GetAt("AECC_GEO"), OpenMode.ForRead) as DBDictionary;
                    if (geoDict != null && geoDict.Contains("AECC_COORDINATE_SYSTEM"))
                    {
                        // If the entry exists but is not an Xrecord, the cast gives null and no
                        // message is written.
                        var xr = tr.GetObject(geoDict.GetAt("AECC_COORDINATE_SYSTEM"), OpenMode.ForRead) as Xrecord;
                        if (xr != null)
                        {
                            var data = xr.Data;
                            if (data != null && data.AsArray().Length > 0)
                            {
                                // Only the first typed value is read. If it is not a string, the
                                // cast gives null and the message ends right after the colon.
                                string csName = data.AsArray()[0].Value as string;
                                ed.WriteMessage("\nCurrent Coordinate System: " + csName);
                            }
                            else
                            {
                                ed.WriteMessage("\nAECC_COORDINATE_SYSTEM found, but it is empty.");
                            }
                        }
                    }
                    else
                    {
                        ed.WriteMessage("\nCoordinate system not assigned.");
                    }
                }
                else
                {
                    ed.WriteMessage("\nAECC_GEO dictionary not found.");
                }
                // Committing ends the transaction without changes, since everything was opened for
                // reading.
                tr.Commit();
            }
        }

        // Cota do perfil na estaca, com duas casas. Fora da extensão do perfil vale 0, como nos
        // pontos amostrados, em vez de ElevationAt lançar exceção.
        internal static double CotaNoPerfil(Profile perfil, double estaca)
        {
            // Both ends are inclusive here, while the sampling loop excludes the profile start. So
            // a key point exactly at the start gets a real elevation, while a sampled row there
            // gets 0.
            if (estaca < perfil.StartingStation || estaca > perfil.StartingStation + perfil.Length)
                return 0;
            return Math.Round(perfil.ElevationAt(estaca), 2);
        }

        // Converte uma estaca no formato "n+resto" em distância
        internal static double EstacaParaMetros(string estaca, double distanciaEstacas)
        {
            // With distanciaEstacas 20, "12+07.50" gives 12 times 20 plus 7.5, which is 247.5. A
            // null label throws on Split, and a label without "+" throws at partes[1]. int.Parse
            // and double.Parse use the current culture, matching how the labels were formatted.
            string[] partes = estaca.Split('+');
            int numero = int.Parse(partes[0]);
            double resto = double.Parse(partes[1]);
            return numero * distanciaEstacas + resto;
        }

        /// <summary>
        /// One mesh vertex, with coordinates stored rounded to 3 decimals by AddVertex.
        /// </summary>
        public class TinVertex { public double X { get; set; } public double Y { get; set; } public double Z { get; set; } }
        /// <summary>
        /// Three indices into the vertex list of the mesh that owns the triangle, kept in the order
        /// passed.
        /// </summary>
        public class TinTriangle
        {
            public int V1 { get; set; }
            public int V2 { get; set; }
            public int V3 { get; set; }

            public TinTriangle(int v1, int v2, int v3)
            {
                V1 = v1;
                V2 = v2;
                V3 = v3;
            }
        }

        /// <summary>
        /// A quadrilateral side face identified by its four vertex indices in sorted order. Two
        /// prisms that list the same corners in different orders therefore compare equal, but the
        /// order around the face is lost and has to be recovered during triangulation.
        /// </summary>
        public class Face
        {
            public int[] Vertices; // ex: [4, 5, 8, 9]

            public Face(int a, int b, int c, int d)
            {
                Vertices = new int[] { a, b, c, d };
                Array.Sort(Vertices); // Garante ordem fixa
            }

            public override bool Equals(object obj)
            {
                var other = obj as Face;
                return other != null && Vertices.SequenceEqual(other.Vertices);
            }

            /// <summary>
            /// The hash is built from the sorted indices joined by dashes, matching Equals, so
            /// equal faces land in the same dictionary bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return string.Join("-", Vertices).GetHashCode();
            }
        }

        /// <summary>
        /// A vertical prism between a design triangle and the ground triangle sharing its XY. Base
        /// is the triangle that is lower on average and Topo the upper one; Tipo is "C" or "A", and
        /// Volume arrives already rounded to 3 decimals.
        /// </summary>
        public class Prisma
        {
            public int Id { get; set; }
            public TinTriangle Base { get; set; }
            public TinTriangle Topo { get; set; }
            public List<Face> Faces { get; set; }
            public string Tipo {get; set;}
            public double Volume {get; set;}

            public Prisma(int id, TinTriangle bse, TinTriangle topo, List<Face> faces, string tipo, double volume)
            {
                Id = id;
                Base = bse;
                Topo = topo;
                Faces = faces;
                Tipo = tipo;
                Volume = volume;
            }
        }

        /// <summary>
        /// One output region: a closed triangle mesh with its own vertex list, together with its
        /// type, its volume, a name given after sorting and the station of its centroid.
        /// </summary>
        public class Terrapleno
        {
            public List<TinVertex> Vertices { get; set; }
            public List<TinTriangle> Faces { get; set; }
            public string Tipo {get; set;}
            public double Volume {get; set;}
            public string Nome { get; set; } = "";
            public double EstacaRepresentativa { get; set; } 

            public Terrapleno(string tipo, double volume)
            {

                Tipo = tipo;
                Volume = volume;
                Vertices = new List<TinVertex>();
                Faces = new List<TinTriangle>();
            }
            

        }

        public class SectionPoint
        {
            public double Offset { get; set; }
            public double Elevation { get; set; }
        }

        public class CorridorSection
        {
            public double Station { get; set; }
            public List<SectionPoint> Points { get; set; }

            public CorridorSection()
            {
                Points = new List<SectionPoint>();
            }
        }

        public class RegionExport
        {
            public string Corridor {get; set;} // nome do corredor
            public string Baseline { get; set; }
            public double RegionStart { get; set; }
            public double RegionEnd { get; set; }
            public List<CorridorSection> Sections {get; set;}

            public RegionExport()
            {
                Sections = new List<CorridorSection>();
            }
        }

        public class SectionPointExport
        {
            public double Station {get; set;}
            public double Offset {get; set;}
            public double Elevation {get; set;}
        }


    /// <summary>
    /// Indexed triangle mesh as written to the Corredor and MDT files, where Triangles index into
    /// Vertices.
    /// </summary>
    public class TinJson
        {
            public List<TinVertex> Vertices { get; set; } = new List<TinVertex>();
            public List<TinTriangle> Triangles { get; set; } = new List<TinTriangle>();
        }


    /// <summary>
    /// Working store for the cut and fill pass: all prism vertices and every prism created, whose
    /// faces and triangles index into Vertices. Its Prismas count also drives the progress
    /// messages.
    /// </summary>
    public class PrismaJson
        {
            public List<TinVertex> Vertices { get; set; } = new List<TinVertex>();
            public List<Prisma> Prismas { get; set; } = new List<Prisma>();
        }
    }
}
