/*
 * Declares lottery operations: send a customer lottery code, read lottery status by till and Z
 * report number or for one receipt, and set or read an indexed message. The read methods return
 * void.
 */
using System;
using BelvaTro.Common.Retail.Models;

namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IFiscalLotteryRT
    {
        void SendLotteryCode(int op, string customerLotteryCode);

        void ReadLotteryStatus(int op, string tillId, DateTime requestDate, double zRepNum, string kindOfRequest = "00");

        void ReadSingleLotteryStatus(string tillId, double zRepNum, double receiptNumber, DateTime dateOfSaleReceipt, string kindOfReceipt = "00");

        void SetLotteryMessage(int index, bool print, string description);

        void ReadLotteryMessage(int index);
    }
}
