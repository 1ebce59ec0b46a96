using System;
using System.IO;
using System.Windows.Forms;

namespace SuReports
{
    /// <summary>
    /// The meal-plan report form: pick a start and an end date and press the button to save the
    /// meal-plan workbook.
    /// </summary>
    public partial class SolberexReservations
    {
        private SdlUtils.ClosedXML mExcelView;
        private int mRow;
        private int mCol;
        private DateTime mStartDate;
        private DateTime mEndDate;

        internal DateTimePicker StartDateTimePicker;
        internal DateTimePicker EndDateTimePicker;
        private Label StartDateLabel;
        private Label EndDateLabel;
        private Button GenerateButton;

        public SolberexReservations()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            StartDateLabel = new Label { Text = "Start date", Location = new System.Drawing.Point(12, 15), AutoSize = true };
            StartDateTimePicker = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new System.Drawing.Point(90, 12), Width = 150 };
            EndDateLabel = new Label { Text = "End date", Location = new System.Drawing.Point(12, 45), AutoSize = true };
            EndDateTimePicker = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new System.Drawing.Point(90, 42), Width = 150 };
            GenerateButton = new Button { Text = "Meal Plan Report", Location = new System.Drawing.Point(90, 75), Width = 150 };
            GenerateButton.Click += GenerateButton_Click;

            Text = "Meal Plan Report";
            ClientSize = new System.Drawing.Size(260, 110);
            Controls.AddRange(new Control[] { StartDateLabel, StartDateTimePicker, EndDateLabel, EndDateTimePicker, GenerateButton });
        }

        /// <summary>The meal-plan workbook for the picked dates, as xlsx bytes.</summary>
        internal byte[] CreateMealPlanWorkbook()
        {
            mExcelView = new SdlUtils.ClosedXML("Meal Plan");
            mRow = mExcelView.setHeader(Text);
            MealPlanCustomLayout();
            return mExcelView.GetAsStreamBytes();
        }

        private void GenerateButton_Click(object sender, EventArgs e)
        {
            byte[] workbook = CreateMealPlanWorkbook();
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel workbook (*.xlsx)|*.xlsx", FileName = "MealPlan.xlsx" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    File.WriteAllBytes(dialog.FileName, workbook);
            }
        }
    }
}
