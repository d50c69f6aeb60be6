/*
 * Shows a wait form inside the SAP client while long work runs. WaitPlease and WaitPleaseLoop both
 * load the waitform layout from an embedded resource on first use, or reshow the form if it
 * already exists. Either can hide the caller's form until the matching hide call shows it again.
 * WaitPleaseLoop also starts a thread running RoundBar, which animates the bars until
 * WaitPleaseLoop(false) clears the shared canRound flag. getProgress instead shows bars in
 * proportion to CurrentValue over MaxVal.
 */
using System;
using System.Data;
using System.Threading;
using System.Reflection;

#region SAP DATA
using SAPbobsCOM;
using SAPbouiCOM;
using APPLICATION = System.Windows.Forms.Application;
#endregion

namespace BelvaTro.Common.SAP
{

    public class WaitPleaseProgressBox
    {
        private SAPbouiCOM.Application mySBO;
        private Thread Th_Round;
        public int MaxVal = 1;
        public int Value = 1;
        public bool ShowText = false;
        private string Message = "% Completato";
        /// <summary>
        /// Shared between the caller's thread and the RoundBar thread. It is set true before the
        /// thread starts and cleared to stop the animation.
        /// </summary>
        private bool canRound = false;

        public WaitPleaseProgressBox(ref SAPbouiCOM.Application SBO, int MaxValue)
        {
            MaxVal = MaxValue;
            ShowText = false;
            Message = "% Completato";
            this.mySBO = SBO;
        }

        public WaitPleaseProgressBox(ref SAPbouiCOM.Application SBO, int MaxValue, Boolean ShowMessage)
        {
            MaxVal = MaxValue;
            ShowText = ShowMessage;
            Message = "% Completato";
            this.mySBO = SBO;
        }

        public WaitPleaseProgressBox(ref SAPbouiCOM.Application SBO, int MaxValue, Boolean ShowMessage, string TextToShow)
        {
            MaxVal = MaxValue;
            ShowText = ShowMessage;
            Message = TextToShow;
            this.mySBO = SBO;
        }

        public Boolean WaitPlease(Boolean show, Form callerForm)
        {
            return WaitPlease(show, callerForm, false);
        }

        /// <summary>
        /// Unlike WaitPleaseLoop, this method uses callerForm without a null check, so a form must
        /// be passed when hideCaller is true or show is false.
        /// </summary>
        public Boolean WaitPlease(Boolean show, Form callerForm, Boolean hideCaller)
        {
            if (show == true)
            {
                if (!Utils.FormExist("waitform", mySBO))
                {
                    Utils.LoadFromManifestXML(Assembly.GetExecutingAssembly(), "Form.waitformbar.srf", mySBO);
                    SAPbouiCOM.PictureBox PictItem = (PictureBox)mySBO.Forms.Item("waitform").Items.Item("1").Specific;
                    // The picture is set only when the form is first loaded; a reshown form keeps
                    // the picture it already has.
                    PictItem.Picture = APPLICATION.StartupPath +
                        @"\Image\wait_please.png";
                }
                else
                {
                    mySBO.Forms.Item("waitform").Visible = true;
                    mySBO.Forms.Item("waitform").Select();
                }

                if (hideCaller) callerForm.Visible = false;
            }
            else
            {
                if (Utils.FormExist("waitform", mySBO))
                    mySBO.Forms.Item("waitform").Close();

                callerForm.Visible = true;
                callerForm.Select();
            }

            return true;
        }

        public Boolean WaitPleaseLoop(Boolean show)
        {
            return WaitPleaseLoop(show, null);
        }

        public Boolean WaitPleaseLoop(Boolean show, Form callerForm)
        {
            return WaitPleaseLoop(show, callerForm, false);
        }

        public Boolean WaitPleaseLoop(Boolean show, Form callerForm, Boolean hideCaller)
        {
            if (show == true)
            {
                if (!Utils.FormExist("waitform", mySBO))
                {
                    Utils.LoadFromManifestXML(Assembly.GetExecutingAssembly(), "Form.waitformbar.srf", mySBO);
                    SAPbouiCOM.PictureBox PictItem = (PictureBox)mySBO.Forms.Item("waitform").Items.Item("1").Specific;
                    PictItem.Picture = APPLICATION.StartupPath +
                        @"\Image\wait_please.png";
                }
                else
                {
                    mySBO.Forms.Item("waitform").Visible = true;
                    mySBO.Forms.Item("waitform").Select();
                }

                if (callerForm != null)
                {
                    if (hideCaller) callerForm.Visible = false;
                }

                // canRound must be true before Start, since RoundBar leaves its loop at once if it
                // reads false.
                canRound = true;
                Th_Round = new Thread((p) => RoundBar());
                Th_Round.Start();
            }
            else
            {
                canRound = false;
                // Waits one second so that RoundBar, which sleeps 400 ms between flag checks, can
                // see canRound is false and stop before the form is closed.
                Thread.Sleep(1000);
                if (Utils.FormExist("waitform", mySBO))
                    mySBO.Forms.Item("waitform").Close();

                if (callerForm != null)
                {
                    callerForm.Visible = true;
                    callerForm.Select();
                }
            }

            return true;
        }

        public void getProgress(int CurrentValue)
        {
            try
            {
                SAPbouiCOM.Form oForm = mySBO.Forms.Item("waitform");
                // Example: CurrentValue 37 with MaxVal 200 gives 18.5, which Convert.ToInt32
                // rounds to the even value 18. Integer division by 10 then gives 1, so only bar01
                // is shown. A MaxVal of 0 throws here, and the catch ignores it.
                int ProgressBar = Convert.ToInt32(((decimal)CurrentValue / (decimal)MaxVal) * 100);
                int BarCount = Convert.ToInt32(ProgressBar / 10);
                string iStr = "";
                // Bars are only ever made visible here, never hidden. A percentage of 110 or more
                // asks for bar11 or higher; if that item does not exist, the lookup throws and the
                // catch also skips the caption update.
                for (int i = 1; i <= BarCount; i++)
                {
                    iStr = "bar" + i.ToString("00");
                    oForm.Items.Item(iStr).Visible = true;
                }

                // mostro il messaggio?
                if (ShowText == true)
                {
                    ((SAPbouiCOM.StaticText)oForm.Items.Item("txtinfo").Specific).Caption = ProgressBar.ToString() + Message;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the background thread. pos cycles from 0 to 11 and lights whichever of bars
        /// pos-1, pos and pos+1 fall within 1 to 10. For example, pos 0 shows only bar01, pos 5
        /// shows bar04 to bar06, and pos 11 shows only bar10.
        /// </summary>
        private Boolean RoundBar()
        {
            SAPbouiCOM.Form oForm = mySBO.Forms.Item("waitform");
            int pos = 0;

            try
            {
                while (canRound)
                {
                    oForm.Freeze(true);

                    string iStr = "";
                    for (int i = 1; i <= 10; i++)
                    {
                        iStr = "bar" + i.ToString("00");
                        if (pos == i | pos - 1 == i | pos + 1 == i)
                        {
                            oForm.Items.Item(iStr).Visible = true;
                        }
                        else
                        {
                            oForm.Items.Item(iStr).Visible = false;
                        }
                    }
                    oForm.Freeze(false);

                    // canRound is checked on both sides of the sleep, so a stop request ends the
                    // loop within about one 400 ms wait.
                    if (!canRound) break;

                    Thread.Sleep(400);

                    if (!canRound) break;

                    if (pos == 11) pos = 0;
                    else pos++;

                }

                return true;
            }
            catch (Exception)
            {
                // On any UI error the wait form is closed here and false is returned, but the
                // thread lambda discards that result.
                if (Utils.FormExist("waitform", mySBO))
                    mySBO.Forms.Item("waitform").Close();

                return false;
            }
        }
    }
}
