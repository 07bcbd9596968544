// Stand-in for opening a drawing in the CAD host: reads the stand-in's JSON drawing file into a Database.
// Not the real host. The file holds (every part optional):
//   alinhamentos: [{ nome, estacaInicial, pontoInicial: [x, y], direcaoInicial (radians, from the X axis),
//                    elementos: [{ tipo: "reta", comprimento }
//                                | { tipo: "arco", raio, comprimento, lado: "D" | "E" }
//                                | { tipo: "espiral", raioInicial, raioFinal (0: tangent end), comprimento, lado }
//                                | { tipo: "espiral-arco-espiral", espiralEntrada, arco, espiralSaida, raio, lado }],
//                    perfis: [{ nome, tipo: "EG" | "FG", pvis: [[estaca, cota], ...] }] }]
//   superficies:  [{ nome, pontos: [[x, y, z], ...], triangulos: [[i, j, k], ...] }]
//   corredores:   [{ nome, linhasBase: [nome do alinhamento, ...], superficies: [nome da superfície, ...] }]
//   objetosNomeados: nested objects are dictionaries; an array is a record holding its values
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class Desenho
    {
        internal static Database Ler(string arquivo)
        {
            var raiz = JObject.Parse(File.ReadAllText(arquivo));
            var db = new Database();
            var porNome = new Dictionary<string, ObjectId>();

            foreach (JObject a in Lista(raiz, "alinhamentos"))
            {
                var alinhamento = new Alignment { Name = (string)a["nome"], StartingStation = (double?)a["estacaInicial"] ?? 0 };
                var ponto = a["pontoInicial"]?.ToObject<double[]>() ?? new double[2];
                double estaca = alinhamento.StartingStation, direcao = (double?)a["direcaoInicial"] ?? 0;
                var inicio = new Point2d(ponto[0], ponto[1]);
                foreach (JObject el in Lista(a, "elementos"))
                {
                    double lado = (string)el["lado"] == "D" ? -1 : 1;
                    AlignmentEntity entidade;
                    switch ((string)el["tipo"])
                    {
                        case "reta": entidade = Trecho(new AlignmentLine(), (double)el["comprimento"], 0, 0); break;
                        case "arco":
                            double k = lado / (double)el["raio"];
                            entidade = Trecho(new AlignmentArc(), (double)el["comprimento"], k, k);
                            break;
                        case "espiral":
                            entidade = Trecho(new AlignmentSpiral(), (double)el["comprimento"], lado * Curvatura(el["raioInicial"]), lado * Curvatura(el["raioFinal"]));
                            break;
                        case "espiral-arco-espiral":
                            double kc = lado / (double)el["raio"];
                            var scs = new AlignmentSCS { SpiralIn = Trecho(new AlignmentSpiral(), (double)el["espiralEntrada"], 0, kc) };
                            Encadear(scs.SpiralIn, estaca, inicio, direcao);
                            scs.Arc = Trecho(new AlignmentArc(), (double)el["arco"], kc, kc);
                            Encadear(scs.Arc, scs.SpiralIn.EndStation, scs.SpiralIn.EndPoint, scs.SpiralIn.EndDirection);
                            scs.SpiralOut = Trecho(new AlignmentSpiral(), (double)el["espiralSaida"], kc, 0);
                            Encadear(scs.SpiralOut, scs.Arc.EndStation, scs.Arc.EndPoint, scs.Arc.EndDirection);
                            entidade = Trecho(scs, scs.SpiralIn.Length + scs.Arc.Length + scs.SpiralOut.Length, 0, 0);
                            break;
                        default: throw new InvalidDataException($"Unknown alignment entity '{el["tipo"]}' in {arquivo}.");
                    }
                    Encadear(entidade, estaca, inicio, direcao);
                    alinhamento.Entidades.Add(entidade);
                    estaca = entidade.EndStation;
                    inicio = entidade.EndPoint;
                    direcao = entidade.EndDirection;
                }
                foreach (JObject p in Lista(a, "perfis"))
                {
                    var perfil = new Profile { Name = (string)p["nome"], ProfileType = (ProfileType)Enum.Parse(typeof(ProfileType), (string)p["tipo"]) };
                    perfil.Pvis.AddRange(p["pvis"].ToObject<double[][]>().Select(v => (v[0], v[1])).OrderBy(v => v.Item1));
                    alinhamento.Perfis.Add(db.Adicionar(perfil));
                }
                porNome[alinhamento.Name] = db.Adicionar(alinhamento);
                db.Alinhamentos.Add(alinhamento.ObjectId);
            }

            foreach (JObject s in Lista(raiz, "superficies"))
            {
                var superficie = new TinSurface { Name = (string)s["nome"] };
                var vertices = s["pontos"].ToObject<double[][]>().Select(v => new TinSurfaceVertex(new Point3d(v[0], v[1], v[2]))).ToList();
                foreach (var t in s["triangulos"].ToObject<int[][]>())
                    superficie.Triangulos.Add(new TinSurfaceTriangle(vertices[t[0]], vertices[t[1]], vertices[t[2]]));
                porNome[superficie.Name] = db.Adicionar(superficie);
                db.Superficies.Add(superficie.ObjectId);
            }

            foreach (JObject c in Lista(raiz, "corredores"))
            {
                var corredor = new Corridor { Name = (string)c["nome"] };
                foreach (var nome in Lista(c, "linhasBase"))
                    corredor.Baselines.Add(new Baseline { AlignmentId = porNome[(string)nome] });
                foreach (var nome in Lista(c, "superficies"))
                    corredor.CorridorSurfaces.Add(new CorridorSurface { SurfaceId = porNome[(string)nome] });
                db.Corredores.Add(db.Adicionar(corredor));
            }

            // The dictionary holds only what the file gives. A real drawing's named objects
            // dictionary always has standard entries such as ACAD_GROUP.
            db.NamedObjectsDictionaryId = ObjetoNomeado(db, raiz["objetosNomeados"] ?? new JObject());
            return db;
        }

        private static IEnumerable<JToken> Lista(JToken pai, string nome) => (IEnumerable<JToken>)pai[nome] ?? new JArray();

        private static double Curvatura(JToken raio) => (double)raio == 0 ? 0 : 1 / (double)raio;

        private static T Trecho<T>(T entidade, double comprimento, double curvaturaInicial, double curvaturaFinal) where T : AlignmentEntity
        {
            entidade.Length = comprimento;
            entidade.CurvaturaInicial = curvaturaInicial;
            entidade.CurvaturaFinal = curvaturaFinal;
            return entidade;
        }

        private static void Encadear(AlignmentEntity entidade, double estaca, Point2d inicio, double direcao)
        {
            entidade.StartStation = estaca;
            entidade.PontoInicial = inicio;
            entidade.DirecaoInicial = direcao;
        }

        private static ObjectId ObjetoNomeado(Database db, JToken token)
        {
            if (token is JObject objeto)
            {
                var dicionario = new DBDictionary();
                foreach (var entrada in objeto.Properties())
                    dicionario.Entradas[entrada.Name] = ObjetoNomeado(db, entrada.Value);
                return db.Adicionar(dicionario);
            }
            var valores = ((JArray)token).Select(v => new TypedValue(((JValue)v).Value)).ToArray();
            return db.Adicionar(new Xrecord { Data = new ResultBuffer(valores) });
        }
    }
}
