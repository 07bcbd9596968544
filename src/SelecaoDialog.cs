/*
 * Builds a Windows Forms dialog that lets the user choose items from the active Civil 3D drawing:
 * an alignment, a ground profile and a design profile, a corridor, a ground surface and a design
 * surface. It also takes a station spacing and an output file path, and exposes every choice
 * through read-only properties. The constructor lays out the controls, fills the alignment combo
 * inside a transaction, and attaches a SelectedIndexChanged handler. That handler refills every
 * dependent combo for the chosen alignment inside its own transaction. The properties read the
 * controls at the moment they are called, and the export button sets DialogResult.OK only after a
 * minimal validation.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace Zalravo
{
    public class SelecaoDialog : Form
    {    
        private Label lbl_alin = new Label();
        private Label lbl_perfil1 = new Label();
        private Label lbl_perfil2 = new Label();
        private Label lbl_corridor = new Label();
        private Label lbl_superficieTerreno = new Label();
        private Label lbl_superficieProjeto = new Label();
        private Label lbl_dist_estacas = new Label();
        private ComboBox comboAlinhamento = new ComboBox();
        private ComboBox comboPerfil1 = new ComboBox();
        private ComboBox comboPerfil2 = new ComboBox();
        private ComboBox comboCorredor = new ComboBox();
        private ComboBox comboSuperficieTerreno = new ComboBox();
        private ComboBox comboSuperficieProjeto = new ComboBox();
        private TextBox editBoxDistanciaEstacas = new TextBox();
        private TextBox txtCaminho = new TextBox();
        private Button btnSalvar = new Button();
        private Button btnOk = new Button();
        /// <summary>
        /// Each entity property casts the combo's SelectedItem with "as", so it yields null when
        /// the combo is empty or nothing is selected, rather than throwing.
        /// </summary>
        public Alignment AlinhamentoSelecionado => comboAlinhamento.SelectedItem as Alignment;
        public Profile PerfilTerreno => comboPerfil1.SelectedItem as Profile;
        public Profile PerfilProjeto => comboPerfil2.SelectedItem as Profile;
        public Corridor CorredorProjeto => comboCorredor.SelectedItem as Corridor;
        public Double distanciaEstacas
        {
            get
            {
                // Parsing uses the current culture, and any text that fails falls back to 20.0.
                // For example, "abc" or an empty box gives 20.0, while "25,5" under a
                // comma-decimal culture gives 25.5. Any number TryParse accepts is returned as is,
                // including zero or negative values.
                if (double.TryParse(editBoxDistanciaEstacas.Text, out double a) == false)
                    return 20.0;
                else
                    return a;
            }
        }
        public Surface SuperficieProjeto => comboSuperficieProjeto.SelectedItem as Surface;
        public Surface SuperficieTerreno => comboSuperficieTerreno.SelectedItem as Surface;
        /// <summary>
        /// Returns the text exactly as it stands, so a path typed by hand is used without going
        /// through the save dialog.
        /// </summary>
        public string CaminhoArquivo => txtCaminho.Text;
        public SelecaoDialog(CivilDocument civDoc)
        {
            // Configuração da janela
            this.Text = "Exporta Geometria/Terraplenagem para ZALRAVO";
            this.Width = 800;
            this.Height = 440;

            // Labels
            lbl_alin.Left = 20; lbl_alin.Top = 20; lbl_alin.Width = 300; lbl_alin.Text = "Alinhamento Horizontal";
            // Layout is two columns: labels at x=20 with width 300, and inputs at x=340 with width
            // 340. Rows are 40 pixels apart, from y=20 down to the path row at y=300.
            comboAlinhamento.Left = 340; comboAlinhamento.Top = 20; comboAlinhamento.Width = 340;

            lbl_perfil1.Left = 20; lbl_perfil1.Top = 60; lbl_perfil1.Width = 300; lbl_perfil1.Text = "Perfil do Terreno";
            comboPerfil1.Left = 340; comboPerfil1.Top = 60; comboPerfil1.Width = 340;

            lbl_perfil2.Left = 20; lbl_perfil2.Top = 100; lbl_perfil2.Width = 300; lbl_perfil2.Text = "Projeto Vertical";
            comboPerfil2.Left = 340; comboPerfil2.Top = 100; comboPerfil2.Width = 340;

            lbl_corridor.Left = 20; lbl_corridor.Top = 140; lbl_corridor.Width = 300; lbl_corridor.Text = "Corredor";
            comboCorredor.Left = 340; comboCorredor.Top = 140; comboCorredor.Width = 340;

            lbl_superficieTerreno.Left = 20; lbl_superficieTerreno.Top = 180; lbl_superficieTerreno.Width = 300; lbl_superficieTerreno.Text = "Superfície do Terreno";
            comboSuperficieTerreno.Left = 340; comboSuperficieTerreno.Top = 180; comboSuperficieTerreno.Width = 340;

            lbl_superficieProjeto.Left = 20; lbl_superficieProjeto.Top = 220; lbl_superficieProjeto.Width = 300; lbl_superficieProjeto.Text = "Superfície de Projeto";
            comboSuperficieProjeto.Left = 340; comboSuperficieProjeto.Top = 220; comboSuperficieProjeto.Width = 340;

            lbl_dist_estacas.Left = 20; lbl_dist_estacas.Top = 260; lbl_dist_estacas.Width = 300; lbl_dist_estacas.Text = "Distância em metros entre estacas";
            editBoxDistanciaEstacas.Left = 340; editBoxDistanciaEstacas.Top = 260; editBoxDistanciaEstacas.Width = 340;
            // Escrito na cultura atual, a mesma em que distanciaEstacas lê o texto
            editBoxDistanciaEstacas.Text = 20.0.ToString("0.0");

            // Campo de caminho e botão de escolher arquivo
            btnSalvar.Left = 20; btnSalvar.Top = 300; btnSalvar.Width = 300;
            btnSalvar.Text = "Escolha um arquivo";
            txtCaminho.Left = 340; txtCaminho.Top = 300; txtCaminho.Width = 340;

            // Botão OK
            btnOk.Left = 250; btnOk.Top = 340; btnOk.Width = 200;
            btnOk.Text = "Exportar";

            // Adiciona controles à janela
            Controls.Add(lbl_alin);
            Controls.Add(comboAlinhamento);
            Controls.Add(lbl_perfil1);
            Controls.Add(comboPerfil1);
            Controls.Add(lbl_perfil2);
            Controls.Add(comboPerfil2);
            Controls.Add(lbl_corridor);
            Controls.Add(comboCorredor);
            Controls.Add(lbl_superficieTerreno);
            Controls.Add(comboSuperficieTerreno);
            Controls.Add(lbl_superficieProjeto);
            Controls.Add(comboSuperficieProjeto);
            Controls.Add(lbl_dist_estacas);
            Controls.Add(editBoxDistanciaEstacas);
            Controls.Add(txtCaminho);
            Controls.Add(btnSalvar);
            Controls.Add(btnOk);

            // Eventos de clique
            btnSalvar.Click += BtnSalvar_Click;
            // These handlers are attached before any selection is made, but only the alignment
            // handler below is triggered during construction.
            btnOk.Click += BtnOk_Click;

            // Captura os Alinhamentos no combo
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = 
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // The Alignment objects themselves are stored as combo items, not their names.
                // Setting DisplayMember to "Name" makes the combo show each object's Name
                // property, while SelectedItem still returns the entity.
                foreach (ObjectId alignId in civDoc.GetAlignmentIds())
                {
                    Alignment alinhamento = tr.GetObject(alignId, OpenMode.ForRead) as Alignment;
                    comboAlinhamento.Items.Add(alinhamento);
                }
                comboAlinhamento.DisplayMember = "Name";

                // Ao mudar de Alinhamento controla mais informações
                comboAlinhamento.SelectedIndexChanged += (s, e) =>
                {
                    // Items and Text are both cleared, so entries from the previously chosen
                    // alignment never linger. This also removes any text typed into the editable
                    // combos.
                    comboPerfil1.Items.Clear();
                    comboPerfil2.Items.Clear();
                    comboCorredor.Items.Clear();
                    comboSuperficieTerreno.Items.Clear();
                    comboSuperficieProjeto.Items.Clear();

                    comboPerfil1.Text = "";
                    comboPerfil2.Text = "";
                    comboCorredor.Text = "";
                    comboSuperficieTerreno.Text = "";
                    comboSuperficieProjeto.Text = "";

                    // The path is cleared on every alignment change because the suggested file
                    // name in BtnSalvar_Click is derived from the alignment name. After switching,
                    // the user must choose the file again.
                    txtCaminho.Clear();

                    Alignment alin_select = comboAlinhamento.SelectedItem as Alignment;

                    // A new transaction is opened here because the handler also runs whenever the
                    // user later changes the alignment, after the constructor's transaction has
                    // been committed and disposed.
                    using (Autodesk.AutoCAD.DatabaseServices.Transaction tr1 = 
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId profId in alin_select.GetProfileIds())
                        {
                            Autodesk.Civil.DatabaseServices.Profile perfil = tr1.GetObject(profId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Profile;
                            // Only existing-ground (EG) profiles go to the ground list and
                            // finished-grade (FG) profiles to the design list. Profiles of any
                            // other type are not listed at all.
                            if (perfil.ProfileType == ProfileType.EG)
                            {
                                comboPerfil1.Items.Add(perfil);
                            }
                            else if (perfil.ProfileType == ProfileType.FG)
                            {
                                comboPerfil2.Items.Add(perfil);
                            }
                        }

                        if (comboPerfil1.Items.Count > 0)
                        {
                            comboPerfil1.DisplayMember = "Name";
                            // Selecting the first entry means PerfilTerreno and PerfilProjeto
                            // return a profile by default whenever one exists.
                            comboPerfil1.SelectedIndex = 0;
                        }
                        if (comboPerfil2.Items.Count > 0)
                        {
                            comboPerfil2.DisplayMember = "Name";
                            comboPerfil2.SelectedIndex = 0;
                        }

                        // Every corridor in the drawing is scanned, and a corridor is listed when
                        // any of its baselines references the selected alignment.
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId corId in civDoc.CorridorCollection)
                        {
                            Corridor corridor = tr1.GetObject(corId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Corridor;
                            foreach (Baseline baseline in corridor.Baselines)
                            {
                                if (baseline.AlignmentId == alin_select.ObjectId)
                                {
                                    comboCorredor.Items.Add(corridor);

                                    // Surfaces are collected from every matching corridor, not
                                    // just the one later selected in comboCorredor. For example,
                                    // two matching corridors with two surfaces each give four
                                    // design surface entries, and changing the corridor selection
                                    // does not filter them.
                                    foreach (CorridorSurface corSurface in corridor.CorridorSurfaces)
                                    {
                                        Autodesk.AutoCAD.DatabaseServices.ObjectId surfId = corSurface.SurfaceId;
                                        Surface surface = tr1.GetObject(surfId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Surface;
                                        // The "as" cast gives null when the id does not open as a
                                        // Surface, and those entries are skipped.
                                        if (surface != null)
                                        {
                                            comboSuperficieProjeto.Items.Add(surface);
                                        }
                                    }

                                    // Breaking after the first matching baseline keeps a corridor,
                                    // and its surfaces, from being added twice when several of its
                                    // baselines use the same alignment.
                                    break;
                                }
                            }
                        }

                        // The ground surface list is not filtered by alignment. Every TIN surface
                        // in the drawing is offered, and surfaces of other types are left out.
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId surfId in civDoc.GetSurfaceIds())
                        {
                            Autodesk.Civil.DatabaseServices.Surface surface = tr1.GetObject(surfId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                            if (surface != null && surface is TinSurface)
                            {
                                comboSuperficieTerreno.Items.Add(surface);
                            }
                        }

                        // Each combo gets its DisplayMember and a default selection only when it
                        // has items. An empty combo keeps no selection, so its property returns
                        // null.
                        if (comboSuperficieProjeto.Items.Count > 0)
                        {
                            comboSuperficieProjeto.DisplayMember = "Name";
                            comboSuperficieProjeto.SelectedIndex = 0;
                        }

                        if (comboSuperficieTerreno.Items.Count > 0)
                        {
                            comboSuperficieTerreno.DisplayMember = "Name";
                            comboSuperficieTerreno.SelectedIndex = 0;
                        }

                        if (comboCorredor.Items.Count > 0)
                        {
                            comboCorredor.DisplayMember = "Name";
                            comboCorredor.SelectedIndex = 0;
                        }

                        // Nothing is modified, and committing simply ends the read-only
                        // transaction.
                        tr1.Commit();
                    }

                };

                // Setting SelectedIndex to 0 raises SelectedIndexChanged, which fills all
                // dependent combos before the form is shown. This is why the handler must be
                // attached first. With no alignments in the drawing, nothing is selected, the
                // dependent combos stay empty, and the export button then warns.
                if (comboAlinhamento.Items.Count > 0)
                {
                    comboAlinhamento.SelectedIndex = 0;
                }

                tr.Commit();
            }
        }

        // Método para escolher caminho de salvar arquivo
        private void BtnSalvar_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "Salvar arquivo ZALRAVO";
                dlg.Filter = "ZALRAVO files (*.zalravo)|*.zalravo";
                // The default file name is built from the alignment name shown in the combo, with
                // the .zalravo extension added.
                dlg.FileName = comboAlinhamento.Text + ".zalravo";

                // If the dialog is cancelled, the previous path is kept unchanged.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    txtCaminho.Text = dlg.FileName;
                }
            }
        }

        // Valida campos e fecha janela
        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Only the alignment, the ground profile and the path are required. The design
            // profile, corridor and both surfaces may still be null when this returns OK, and
            // distanciaEstacas falls back to 20.0 on unparsable text.
            if (
                AlinhamentoSelecionado == null ||
                PerfilTerreno == null ||
                string.IsNullOrWhiteSpace(CaminhoArquivo))
            {
                MessageBox.Show(
                    "Preencha todos os campos.", 
                    "Aviso", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Warning);
                // Returning here keeps the form open with its current selections, so the user can
                // complete the missing fields.
                return;
            }

            // Setting DialogResult before closing makes ShowDialog return OK, which distinguishes
            // a validated export from the window being closed another way.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
