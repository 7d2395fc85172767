using System.Windows.Forms;
using System.Collections.Generic;
using System;

namespace EvveRo
{
    public partial class DSJobs : System.Windows.Forms.Form
    {
        // Days 1 to 14 of the monthly panel, as D15-D31 below: flag (day - 1) of the job's Daily string.
        void D01to14_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = int.Parse(((CheckBox)sender).Name.Substring(1)) - 1;
                vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, ((CheckBox)sender).Checked ? "1" : "0");
            }
        }

        void D15_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 14;
                if (D15.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D16_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 15;
                if (D16.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D17_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 16;
                if (D17.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D18_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 17;
                if (D18.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D19_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 18;
                if (D19.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D20_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 19;
                if (D20.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D21_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 20;
                if (D21.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D22_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 21;
                if (D22.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D23_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 22;
                if (D23.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D24_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 23;
                if (D24.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D25_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 24;
                if (D25.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D26_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 25;
                if (D26.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D27_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 26;
                if (D27.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D28_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 27;
                if (D28.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D29_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 28;
                if (D29.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D30_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 29;
                if (D30.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void D31_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 30;
                if (D31.Checked)
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cJanuary_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 0;
                if (cJanuary.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cFebruary_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 1;
                if (cFebruary.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cMarch_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 2;
                if (cMarch.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cApril_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 3;
                if (cApril.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cMay_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 4;
                if (cMay.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cJune_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 5;
                if (cJune.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cJuly_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 6;
                if (cJuly.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cAugust_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 7;
                if (cAugust.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cSeptember_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 8;
                if (cSeptember.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cOctober_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 9;
                if (cOctober.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void cNovember_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 10;
                if (cNovember.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void December_CheckedChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                int vIndex = 11;
                if (cDecember.Checked)
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "1");
                else
                    vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Remove(vIndex, 1).Insert(vIndex, "0");
            }
        }

        void Cdays_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                string vDay = Cdays.SelectedItem.ToString();
                if (vDay == "First")
                    vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = "FI-" + vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(3);
                else if (vDay == "Second")
                    vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = "SE-" + vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(3);
                else if (vDay == "Third")
                    vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = "TH-" + vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(3);
                else if (vDay == "Fourth")
                    vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = "FO-" + vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(3);
                else if (vDay == "Last")
                    vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = "LA-" + vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(3);
            }
        }

        void CWeek_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
            {
                switch (CWeek.SelectedItem.ToString())
                {
                    case "Monday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Mon";
                        break;
                    case "Tuesday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Tue";
                        break;
                    case "Wednesday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Wed";
                        break;
                    case "Thursday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Thu";
                        break;
                    case "Friday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Fri";
                        break;
                    case "Saturday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Sat";
                        break;
                    case "Sunday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "Sun";
                        break;
                    case "Weekday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "WKD";
                        break;
                    case "Weekendday":
                        vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 3) + "WKE";
                        break;
                }
            }
        }
    }
}
