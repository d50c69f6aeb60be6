/*
 * Wraps the shared Logger behind instance methods that cannot throw. Each Write method calls
 * Logger.Log or Logger.Error inside a try block whose catch discards any exception, so a failing
 * log write never reaches the caller. The severity, level and extra-information arguments of the
 * overloads are not passed on, so each overload writes the same as its shortest form. Several
 * members, including the private database log methods, have empty bodies and do nothing when
 * called.
 */
using System;
using BelvaTro.Common.SAP;
using System.Data.SqlClient;
using SAPbouiCOM;
using BelvaTro.Common;
using BelvaTro.Common.Logging;
namespace BelvaTro.Common.SAP
{
    public class ErrorManager
    {

        /// <summary>
        /// Empty body: the EventManager reference is neither read nor stored.
        /// </summary>
        public void SetDatiGenerali(ref EventManager oEventManager)
        {

        }
        #region Metodi per la scrittura del log
        /// <summary>
        /// The try block is empty, so this method writes nothing anywhere.
        /// </summary>
        public void WritePersistentEntry(string message, System.Diagnostics.TraceEventType severity)
        {

            try
            {
            }
            catch (Exception)
            {

            }

        }

        public void WriteEntry(string message)
        {

            try
            {
                Logger.Log(message);
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Gives the same output as WriteEntry(message); severity does not reach the log.
        /// </summary>
        public void WriteEntry(string message, System.Diagnostics.TraceEventType severity)
        {

            try
            {
               Logger.Log(message);
            }
            catch (Exception)
            {
               
            }

        }

        public void WriteException(Exception ex)
        {
            try
            {
                Logger.Error(ex);
            }
            catch (Exception)
            {
               
            }

        }

        public void WriteException(Exception ex, System.Diagnostics.TraceEventType level)
        {
            try
            {
                Logger.Error(ex);
            }
            catch (Exception)
            {
               
            }

        }

        /// <summary>
        /// Only the exception itself is logged; level and infAggiuntive are dropped.
        /// </summary>
        public void WriteException(Exception ex, System.Diagnostics.TraceEventType level, string infAggiuntive)
        {

            try
            {
                Logger.Error(ex);

            }
            catch (Exception)
            {
              
            }

        }

       

        /// <summary>
        /// Empty body: the assembly is not inspected and no state is set.
        /// </summary>
        public void Initialize(System.Reflection.Assembly assembly)
        {
        }
        #endregion
        #region Metodi di scrittura su database
        private void writeDBLog(Exception ex, System.Diagnostics.TraceEventType level, string infAggiuntive)
        {
            try
            {

            }
            catch (Exception)
            {
                
            }

        }

        private void writeDBLog(string message, System.Diagnostics.TraceEventType severity)
        {
            try
            {

            }
            catch (Exception )
            {
                
            }

        }

        private void writeDBLogPersistent(string message, System.Diagnostics.TraceEventType severity)
        {
            try
            {

            }
            catch (Exception )
            {
               
            }

        }
        #endregion
    }
}
