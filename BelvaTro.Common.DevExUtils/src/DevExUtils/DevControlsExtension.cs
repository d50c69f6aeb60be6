/*
 * Trims a DevExpress calculator popup by narrowing its window by 150 pixels, then walking the
 * window's direct child controls once, hiding calculator buttons of the listed types and sliding
 * the remaining buttons left to close the gap. Controls that are not calculator buttons, or that
 * sit inside other controls, are left untouched.
 */
using DevExpress.Utils.Win;
using DevExpress.XtraEditors;
using System.Drawing;

namespace BelvaTro.Common.DevExUtils
{

   public static class DevControlsExtension
   {
      #region IPopupControl
      //http://www.devexpress.com/Support/Center/Question/Details/Q262022
      public static void HideCalculatorButton(this IPopupControl popupControl)
      {

         if (popupControl == null)
            throw new System.ArgumentNullException("oggetto devexpress null");

         // The width cut is applied on every call, so calling this twice on one popup narrows it
         // by 300 pixels.
         var popupForm = popupControl.PopupWindow;

         popupForm.Width = popupForm.Width - 150 ;

         var controls = popupForm.Controls;
         CalculatorButton myCalculatorButton;
         for (int i = 0; i <= controls.Count - 1; i++)
         {
            // For any other control type the cast gives null and the control is skipped.
            myCalculatorButton = controls[i] as CalculatorButton;
            if (myCalculatorButton != null)
            {

               CalcButtonType buttonType = myCalculatorButton.ButtonType;
               switch (buttonType)
               {
                  case CalcButtonType.Subtraction:
                  case CalcButtonType.Addition:
                  case CalcButtonType.Multiplication:
                  case CalcButtonType.Division:
                  case CalcButtonType.Invert:
                  case CalcButtonType.StandardMode:
                  case CalcButtonType.V1Mode:
                  case CalcButtonType.Advanced:
                  case CalcButtonType.BigMemory:
                  case CalcButtonType.PlusMinus:
                  case CalcButtonType.LastResult:
                  case CalcButtonType.Decimal:
                  case CalcButtonType.SignInversion:
                  case CalcButtonType.OK:
                  case (CalcButtonType)26:
                  case (CalcButtonType)27:
                     myCalculatorButton.Hide();
                     break;
                  case CalcButtonType.Cancel:
                     // Point is a struct, so the offset copy must be assigned back; Cancel at
                     // X=200 ends at X=134.
                     Point p = controls[i].Location;
                     p.Offset(-66, 0);
                     controls[i].Location = p;
                     break;

                  default:
                     // Every calculator button type not listed above shifts 48 pixels left, for
                     // example from X=100 to X=52.
                     Point p1 = controls[i].Location;
                     p1.Offset(-48, 0);
                     controls[i].Location = p1;
                     break;
               }

            }
         }
      } 
      #endregion
   }
}
