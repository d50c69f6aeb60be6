/*
 * Creates and updates SAP Business One customer records through the DI API (SAPbobsCOM) from a
 * Card, and adds a starting fidelity bonus after card creation for one database. CreateBP fills a
 * new BusinessPartners object with identity, tax, e-invoicing, address and contact data, then
 * calls Add. AggiornaBP loads the partner by CardCode, rewrites the same fields, finds existing
 * address lines by name to overwrite them, then calls Update. Both methods build address names the
 * same way, so AggiornaBP only finds lines named as CreateBP names them. Failures go into the
 * inherited ValidationErrors list, and both partner methods release the COM object at the end of
 * their normal path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using SAPbobsCOM;

using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.Common;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// Overrides three members of BusinessPartnerBL and keeps no instance state of its own; it uses
    /// the inherited database, ValidationErrors and BPExists.
    /// </summary>
    public class BusinessPartnerBLmineZo : BusinessPartnerBL
    {
        /// <summary>
        /// Name written on the contact-person line that both partner methods fill; AggiornaBP
        /// writes it to whatever contact line is current and does not search for an existing one.
        /// </summary>
        private const string CONTATTO = "Retailone contatto";

        /// <summary>
        /// Returns true when the partner was added or already exists, and false when Add fails or
        /// anything throws; an existing partner still records BPBLERROR04, so true does not mean
        /// ValidationErrors is empty.
        /// </summary>
        public override bool CreateBP(Company company, Card card)
        {
            bool ret = false;

            try
            {
                // The DI API object is requested before the existence check, so the release at the
                // end covers both branches.
                BusinessPartners oBP = (BusinessPartners)company.GetBusinessObject(BoObjectTypes.oBusinessPartners);

                if (!this.BPExists(card.CardCode))
                {
                    oBP.CardCode = card.CardCode;
                    oBP.CardType = BoCardTypes.cCustomer;
                    oBP.FederalTaxID = card.PIva;
                    oBP.AdditionalID = card.CoFi;
                    oBP.Phone1 = card.Telefono;
                    oBP.EmailAddress = card.Email;
                    oBP.Cellular = card.Cellulare;
                    oBP.Currency = "##";

                    // CardName is the company name when given, otherwise "Cognome Nome", cut to
                    // its first 100 characters in either case; for example Cognome "Rossi" and
                    // Nome "Anna" give "Rossi Anna", and null name parts with no RagSociale give "
                    // ".
                    if (!string.IsNullOrEmpty(card.RagSociale))
                    {
                        if (card.RagSociale.Length > 100)
                            oBP.CardName = card.RagSociale.Substring(0, 100);
                        else
                            oBP.CardName = card.RagSociale;

                    }
                    else
                    {

                        string cardName = card.Cognome + " " + card.Nome;

                        if (cardName.Length > 100)
                            oBP.CardName = cardName.Substring(0, 100);
                        else
                            oBP.CardName = cardName;
                    }

                    // Country code used by the e-invoicing rules and as the default address
                    // country: the fiscal code when set, otherwise the residence code. If both are
                    // null, the ToUpper calls below throw, and the catch turns that into
                    // BPBLERROR05.
                    string NazioneCliente = string.IsNullOrEmpty(card.CodeNazioneFisc) ? card.CodeNazione : card.CodeNazioneFisc;

                    //LC017
                    oBP.EDocPECAddress = card.PECAddr;

                    // PersonaFisica selects the partner kind: "Y" private, "N" company, "G"
                    // government. Any other value leaves CompanyPrivate and IPACodeForPA at the
                    // new object's defaults.
                    if (card.PersonaFisica == "Y")
                    {
                        oBP.CompanyPrivate = BoCardCompanyTypes.cPrivate;
                        
                        //LC017
                        if (NazioneCliente.ToUpper().Equals("IT"))
                        {
                            // For an Italian private customer with no PEC address, the IPA code
                            // falls back to "0000000" when the card has none. When a PEC address
                            // is present, the card's IPA code is copied as is, even if it is
                            // blank.
                            if (card.PECAddr.Trim().Equals(""))
                            {
                                if (card.IPACodePA.Trim().Equals(""))
                                {
                                    oBP.IPACodeForPA = "0000000";
                                }
                                else
                                {
                                    oBP.IPACodeForPA = card.IPACodePA;
                                }
                            }
                            else
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                        else
                        {
                            // Outside Italy the card's IPA code is used, or "XXXXXXX" when it is
                            // blank; companies and government bodies below follow the same rule.
                            if (card.IPACodePA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = "XXXXXXX";
                            }
                            else
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }

                        }

                    }
                    else if (card.PersonaFisica == "N")
                    {
                        oBP.CompanyPrivate = BoCardCompanyTypes.cCompany;
                        
                        //LC017
                        if (NazioneCliente.ToUpper().Equals("IT"))
                        {
                            // Italian companies and government bodies get an IPA code only when
                            // the card supplies one; otherwise the field keeps the new object's
                            // default.
                            if (!card.IPACodePA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                        else
                        {
                            if (card.IPACodePA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = "XXXXXXX";
                            }
                            else
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                    }
                    else if (card.PersonaFisica == "G")
                    {
                        oBP.CompanyPrivate = BoCardCompanyTypes.cGovernment;
                        
                        //LC017
                        if (NazioneCliente.ToUpper().Equals("IT"))
                        {
                            if (!card.IPACodePA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                        else
                        {
                            if (card.IPACodePA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = "XXXXXXX";
                            }
                            else
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                    }

                    // Address parts for the bill-to line and the main ship-to line come from the
                    // fiscal address when it has a street, else the residence address, else they
                    // stay empty with Country left at NazioneCliente. Each field falls back to ""
                    // on its own, so a fiscal street with no fiscal country sets Country to "".
                    string strVia = "";
                    string strCity = "";
                    string strState = "";
                    string strCountry = NazioneCliente;
                    string strZipCode = "";
                    string strCivico = "";

                    if (!string.IsNullOrEmpty(card.ViaFiscale))
                    {
                        strVia = string.IsNullOrEmpty(card.ViaFiscale) ? "" : card.ViaFiscale;
                        strCity = string.IsNullOrEmpty(card.LocalitaFisc) ? "" : card.LocalitaFisc;
                        strState = string.IsNullOrEmpty(card.CodeProvinciaFisc) ? "" : card.CodeProvinciaFisc;
                        strCountry = string.IsNullOrEmpty(card.CodeNazioneFisc) ? "" : card.CodeNazioneFisc;
                        strZipCode = string.IsNullOrEmpty(card.CapFiscale) ? "" : card.CapFiscale;
                        strCivico = string.IsNullOrEmpty(card.NumCivicoFisc) ? "" : card.NumCivicoFisc;
                    }
                    else if (!string.IsNullOrEmpty(card.Via))
                    {
                        strVia = string.IsNullOrEmpty(card.Via) ? card.Via : card.Via;
                        strCity = string.IsNullOrEmpty(card.Localita) ? "" : card.Localita;
                        strState = string.IsNullOrEmpty(card.CodeProvincia) ? "" : card.CodeProvincia;
                        strCountry = string.IsNullOrEmpty(card.CodeNazione) ? "" : card.CodeNazione;
                        strZipCode = string.IsNullOrEmpty(card.Cap) ? "" : card.Cap;
                        strCivico = string.IsNullOrEmpty(card.NumCivico) ? "" : card.NumCivico;
                    }

                    // Indirizzo di fatturazione
                    if (("0 - " + oBP.CardName).Length > 50)
                    {
                        oBP.Addresses.AddressName = ("0 - " + oBP.CardName).Substring(0, 50);
                    }
                    else
                    {
                        oBP.Addresses.AddressName = "0 - " + oBP.CardName;
                    }

                    // The DI API Addresses collection starts with one current line, and these
                    // assignments fill it.
                    oBP.Addresses.AddressType = BoAddressType.bo_BillTo;
                    oBP.Addresses.Street = strVia;
                    oBP.Addresses.City = strCity;
                    oBP.Addresses.State = strState;
                    oBP.Addresses.Country = strCountry;
                    oBP.Addresses.ZipCode = strZipCode;
                    oBP.Addresses.StreetNo = strCivico;
                    // Add opens a new line that becomes current, so the next assignments fill the
                    // main ship-to line. It is named by NumCard left-padded with zeros to six
                    // characters (42 becomes "000042") and repeats the bill-to address.
                    oBP.Addresses.Add();

                    // Indirizzo di spedizione
                    oBP.Addresses.AddressName = card.NumCard.ToString().PadLeft(6, '0'); ;
                    oBP.Addresses.AddressType = BoAddressType.bo_ShipTo;
                    oBP.Addresses.Street = strVia;
                    oBP.Addresses.City = strCity;
                    oBP.Addresses.State = strState;
                    oBP.Addresses.Country = strCountry;
                    oBP.Addresses.ZipCode = strZipCode;
                    oBP.Addresses.StreetNo = strCivico;

                    // A delivery street adds a third line named with the padded number plus
                    // "D001", for example "000042D001", holding the delivery fields. Add runs
                    // first so the main ship-to line keeps its values; the last line filled is
                    // saved with the partner without a further Add.
                    if (!string.IsNullOrEmpty(card.ViaConsegna))
                    {
                        oBP.Addresses.Add();
                        oBP.Addresses.AddressName = card.NumCard.ToString().PadLeft(6, '0') + "D001";
                        oBP.Addresses.AddressType = BoAddressType.bo_ShipTo;
                        oBP.Addresses.Street = string.IsNullOrEmpty(card.ViaConsegna) ? "" : card.ViaConsegna;
                        oBP.Addresses.City = string.IsNullOrEmpty(card.LocalitaConsegna) ? "" : card.LocalitaConsegna;
                        oBP.Addresses.State = string.IsNullOrEmpty(card.CodeProvinciaConsegna) ? "" : card.CodeProvinciaConsegna;
                        oBP.Addresses.Country = string.IsNullOrEmpty(card.CodeNazioneConsegna) ? "" : card.CodeNazioneConsegna;
                        oBP.Addresses.ZipCode = string.IsNullOrEmpty(card.CapConsegna) ? "" : card.CapConsegna;
                        oBP.Addresses.StreetNo = string.IsNullOrEmpty(card.NumCivicoConsegna) ? "" : card.NumCivicoConsegna;
                    }

                    // salvo il dettaglio del cliente
                    oBP.ContactEmployees.Name = CONTATTO;
                    // The contact address is street, comma and house number, for example "Via
                    // Roma, 5", passed to StringUtils.Truncate with 100. It uses the residence
                    // fields, not the fiscal ones chosen for the addresses.
                    oBP.ContactEmployees.Address = StringUtils.Truncate(card.Via + ", " + card.NumCivico, 100);
                    oBP.ContactEmployees.Phone1 = card.Telefono;
                    oBP.ContactEmployees.Phone2 = card.Telefono;
                    oBP.ContactEmployees.MobilePhone = card.Cellulare;
                    oBP.ContactEmployees.E_Mail = card.Email;
                    oBP.ContactEmployees.FirstName = card.Nome;
                    oBP.ContactEmployees.LastName = card.Cognome;
                    oBP.ContactEmployees.MiddleName = card.SecNome;
                    oBP.ContactEmployees.PlaceOfBirth = card.Nationality;

                    // The birth date is set only when present and later than DateTime.MinValue, so
                    // an unset date that arrives as MinValue is not sent.
                    if (card.DataNascita.HasValue && card.DataNascita.Value > DateTime.MinValue)
                    {
                        oBP.ContactEmployees.DateOfBirth = (DateTime)card.DataNascita;
                    }

                    // Sex "M" or "F" maps to the matching gender and any other non-empty value to
                    // undefined; null or empty leaves the gender untouched.
                    if (!string.IsNullOrEmpty(card.Sesso))
                    {
                        if (card.Sesso == "M")
                        {
                            oBP.ContactEmployees.Gender = BoGenderTypes.gt_Male;
                        }
                        else if (card.Sesso == "F")
                        {
                            oBP.ContactEmployees.Gender = BoGenderTypes.gt_Female;
                        }
                        else
                        {
                            oBP.ContactEmployees.Gender = BoGenderTypes.gt_Undefined;
                        }
                    }

                    // Add returns 0 on success. Otherwise the error key joins "BPBLERROR03" with
                    // the DI API's last error code (code -10 gives "BPBLERROR03-10") and stores
                    // the description with it.
                    if (oBP.Add() != 0)
                    {
                        base.ValidationErrors.Add(new ValidationError("BPBLERROR03" + company.GetLastErrorCode().ToString(), company.GetLastErrorDescription()));
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else
                {
                    // An existing CardCode counts as success but still records BPBLERROR04 with
                    // the code in the message.
                    ret = true;
                    base.ValidationErrors.Add(new ValidationError("BPBLERROR04", "Business partner " + card.CardCode + " esistente già in archivio"));
                }

                // DI API objects are COM objects. Releasing the reference and forcing a collection
                // frees the underlying object now instead of at finalization. This only runs when
                // no exception was thrown.
                if (Marshal.IsComObject(oBP)) Marshal.ReleaseComObject(oBP);
                oBP = null;
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the COM calls, yields false. It is logged
                // twice (message, then the full exception) and recorded as BPBLERROR05 with the
                // CardCode.
                ret = false;
                Common.Logging.Logger.Error("Errore nella creazione del BP " + card.CardCode + ". " + ex.Message);
                Common.Logging.Logger.Error(ex);
                base.ValidationErrors.Add(new ValidationError("BPBLERROR05", "Errore nella creazione del BP " + card.CardCode + ". " + ex.Message));
            }

            return ret;
        }

        /// <summary>
        /// Rewrites an existing partner in place and returns true only when GetByKey finds CardCode
        /// and Update succeeds. It has no try/catch, so exceptions reach the caller. A missing
        /// partner records BPBLERROR06.
        /// </summary>
        public override bool AggiornaBP(Company company, Card card)
        {
            bool ret = false;
            BusinessPartners oBP = (BusinessPartners)company.GetBusinessObject(BoObjectTypes.oBusinessPartners);

            if (oBP.GetByKey(card.CardCode))
            {
                oBP.FederalTaxID = card.PIva;
                oBP.AdditionalID = card.CoFi;
                oBP.Phone1 = card.Telefono;
                oBP.EmailAddress = card.Email;
                oBP.Cellular = card.Cellulare;
                oBP.Currency = "##";

                // CardName is rebuilt with the CreateBP rule before the bill-to name is derived
                // from it. If the name changed, the new bill-to name no longer matches the stored
                // line, and a new line is used instead.
                if (!string.IsNullOrEmpty(card.RagSociale))
                {
                    if (card.RagSociale.Length > 100)
                        oBP.CardName = card.RagSociale.Substring(0, 100);
                    else
                        oBP.CardName = card.RagSociale;
                }
                else
                {
                    string cardName = card.Cognome + " " + card.Nome;

                    if (cardName.Length > 100)
                        oBP.CardName = cardName.Substring(0, 100);
                    else
                        oBP.CardName = cardName;
                }

                if (card.PersonaFisica == "Y")
                {
                    oBP.CompanyPrivate = BoCardCompanyTypes.cPrivate;
                }
                else if (card.PersonaFisica == "N")
                {
                    oBP.CompanyPrivate = BoCardCompanyTypes.cCompany;
                }
                else if (card.PersonaFisica == "G")
                {
                    oBP.CompanyPrivate = BoCardCompanyTypes.cGovernment;
                }

                //LC017
                oBP.EDocPECAddress = card.PECAddr;
                string NazioneCliente = string.IsNullOrEmpty(card.CodeNazioneFisc) ? card.CodeNazione : card.CodeNazioneFisc;
                
                // For existing partners the IPA rules keep a stored code. A placeholder is written
                // only when both the card code and the stored field are blank, and a non-blank
                // card code always replaces the stored one. EDocPECAddress already holds
                // card.PECAddr from the assignment above.
                if (card.PersonaFisica == "Y")
                {
                    oBP.CompanyPrivate = BoCardCompanyTypes.cPrivate;
                    
                    //LC017
                    if (NazioneCliente.ToUpper().Equals("IT"))
                    {
                        // Italian private customer: with no PEC address, a blank stored code
                        // becomes "0000000". With a PEC address, a blank card code leaves the
                        // stored code as it is.
                        if (oBP.EDocPECAddress.Trim().Equals(""))
                        {
                            if (card.IPACodePA.Trim().Equals(""))
                            {
                                if (oBP.IPACodeForPA.Trim().Equals(""))
                                {
                                    oBP.IPACodeForPA = "0000000";
                                }
                            }
                            else
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                        else
                        {
                            if (!card.IPACodePA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = card.IPACodePA;
                            }
                        }
                    }
                    else
                    {
                        if (card.IPACodePA.Trim().Equals(""))
                        {
                            if (oBP.IPACodeForPA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = "XXXXXXX";
                            }
                        }
                        else
                        {
                            oBP.IPACodeForPA = card.IPACodePA;
                        }

                    }


                }
                else if (card.PersonaFisica == "N")
                {
                    oBP.CompanyPrivate = BoCardCompanyTypes.cCompany;
                    
                    //LC017
                    if (NazioneCliente.ToUpper().Equals("IT"))
                    {
                        if (!card.IPACodePA.Trim().Equals(""))
                        {
                            oBP.IPACodeForPA = card.IPACodePA;
                        }
                    }
                    else
                    {
                        if (card.IPACodePA.Trim().Equals(""))
                        {
                            if (oBP.IPACodeForPA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = "XXXXXXX";
                            }
                        }
                        else
                        {
                            oBP.IPACodeForPA = card.IPACodePA;
                        }
                    }
                }
                else if (card.PersonaFisica == "G")
                {
                    oBP.CompanyPrivate = BoCardCompanyTypes.cGovernment;
                    
                    //LC017
                    if (NazioneCliente.ToUpper().Equals("IT"))
                    {
                        if (!card.IPACodePA.Trim().Equals(""))
                        {
                            oBP.IPACodeForPA = card.IPACodePA;
                        }
                    }
                    else
                    {
                        if (card.IPACodePA.Trim().Equals(""))
                        {
                            if (oBP.IPACodeForPA.Trim().Equals(""))
                            {
                                oBP.IPACodeForPA = "XXXXXXX";
                            }
                        }
                        else
                        {
                            oBP.IPACodeForPA = card.IPACodePA;
                        }
                    }
                }

                // Indirizzo di fatturazione
                string strAddressName = "";
                // The bill-to name is derived exactly as in CreateBP, so the search below can find
                // the line CreateBP created.
                if (("0 - " + oBP.CardName).Length > 50)
                {
                    strAddressName = ("0 - " + oBP.CardName).Substring(0, 50);
                }
                else
                {
                    strAddressName = "0 - " + oBP.CardName;
                }

                // Same choice of address source as in CreateBP: fiscal street first, then
                // residence street, else empty parts with the NazioneCliente country.
                string strVia = "";
                string strCity = "";
                string strState = "";
                string strCountry = NazioneCliente;
                string strZipCode = "";
                string strCivico = "";

                if (!string.IsNullOrEmpty(card.ViaFiscale))
                {
                    strVia = string.IsNullOrEmpty(card.ViaFiscale) ? "" : card.ViaFiscale;
                    strCity = string.IsNullOrEmpty(card.LocalitaFisc) ? "" : card.LocalitaFisc;
                    strState = string.IsNullOrEmpty(card.CodeProvinciaFisc) ? "" : card.CodeProvinciaFisc;
                    strCountry = string.IsNullOrEmpty(card.CodeNazioneFisc) ? "" : card.CodeNazioneFisc;
                    strZipCode = string.IsNullOrEmpty(card.CapFiscale) ? "" : card.CapFiscale;
                    strCivico = string.IsNullOrEmpty(card.NumCivicoFisc) ? "" : card.NumCivicoFisc;
                }
                else if (!string.IsNullOrEmpty(card.Via))
                {
                    strVia = string.IsNullOrEmpty(card.Via) ? card.Via : card.Via;
                    strCity = string.IsNullOrEmpty(card.Localita) ? "" : card.Localita;
                    strState = string.IsNullOrEmpty(card.CodeProvincia) ? "" : card.CodeProvincia;
                    strCountry = string.IsNullOrEmpty(card.CodeNazione) ? "" : card.CodeNazione;
                    strZipCode = string.IsNullOrEmpty(card.Cap) ? "" : card.Cap;
                    strCivico = string.IsNullOrEmpty(card.NumCivico) ? "" : card.NumCivico;
                }

                // The DI API keeps one current address line. The loop moves it with SetCurrentLine
                // and stops at the first case-insensitive name match, leaving that line current so
                // the assignments below overwrite it.
                bool findAddress = false;

                for (int i = 0; i < oBP.Addresses.Count; i++)
                {
                    oBP.Addresses.SetCurrentLine(i);

                    if (oBP.Addresses.AddressName.ToLower().Equals(strAddressName.ToLower()))
                    {
                        findAddress = true;
                        break;
                    }
                }

                // With no match, the current line is the last one. It is reused only when it is
                // the collection's single line and has an empty name; otherwise Add opens a new
                // line. One existing unnamed line is reused, while two lines of any names lead to
                // a new one.
                if (!findAddress)
                {
                    if (oBP.Addresses.Count > 1 || !oBP.Addresses.AddressName.Equals(""))
                        oBP.Addresses.Add();
                }

                // Whether it was matched or new, the current line gets the full bill-to data,
                // replacing all its fields.
                oBP.Addresses.AddressName = strAddressName;
                oBP.Addresses.AddressType = BoAddressType.bo_BillTo;
                oBP.Addresses.Street = strVia;
                oBP.Addresses.City = strCity;
                oBP.Addresses.State = strState;
                oBP.Addresses.Country = strCountry;
                oBP.Addresses.ZipCode = strZipCode;
                oBP.Addresses.StreetNo = strCivico;

                findAddress = false;

                // Looks for the delivery line "<padded NumCard>D001". The search always runs, but
                // its result is used only when ViaConsegna is set; without a delivery street, an
                // existing delivery line is left unchanged.
                for (int i = 0; i < oBP.Addresses.Count; i++)
                {
                    oBP.Addresses.SetCurrentLine(i);

                    if (oBP.Addresses.AddressName.ToLower().Equals((card.NumCard.ToString().PadLeft(6, '0') + "D001").ToLower()))
                    {
                        findAddress = true;
                        break;
                    }
                }
                // Indirizzo di spedizione
                if (!string.IsNullOrEmpty(card.ViaConsegna))
                {
                    // A found delivery line is overwritten in place; otherwise the same
                    // reuse-or-Add rule as for the bill-to line applies.
                    if (!findAddress)
                    {
                        if (oBP.Addresses.Count > 1 || !oBP.Addresses.AddressName.Equals(""))
                            oBP.Addresses.Add();
                    }

                    oBP.Addresses.AddressName = card.NumCard.ToString().PadLeft(6, '0') + "D001";
                    oBP.Addresses.AddressType = BoAddressType.bo_ShipTo;
                    oBP.Addresses.Street = string.IsNullOrEmpty(card.ViaConsegna) ? "" : card.ViaConsegna;
                    oBP.Addresses.City = string.IsNullOrEmpty(card.LocalitaConsegna) ? "" : card.LocalitaConsegna;
                    oBP.Addresses.State = string.IsNullOrEmpty(card.CodeProvinciaConsegna) ? "" : card.CodeProvinciaConsegna;
                    oBP.Addresses.Country = string.IsNullOrEmpty(card.CodeNazioneConsegna) ? "" : card.CodeNazioneConsegna;
                    oBP.Addresses.ZipCode = string.IsNullOrEmpty(card.CapConsegna) ? "" : card.CapConsegna;
                    oBP.Addresses.StreetNo = string.IsNullOrEmpty(card.NumCivicoConsegna) ? "" : card.NumCivicoConsegna;
                }

                findAddress = false;

                // Looks for the main ship-to line, named by the zero-padded NumCard alone, for
                // example "000042". This name is a prefix of the delivery name, but the comparison
                // needs full equality, so "000042D001" is not matched.
                for (int i = 0; i < oBP.Addresses.Count; i++)
                {
                    oBP.Addresses.SetCurrentLine(i);

                    if (oBP.Addresses.AddressName.ToLower().Equals(card.NumCard.ToString().PadLeft(6, '0').ToLower()))
                    {
                        findAddress = true;
                        break;
                    }
                }

                // The padded-NumCard ship-to line carries the fiscal or residence address, as in
                // CreateBP: it is refreshed, or added when missing, whether or not a delivery
                // street is given.
                if (!findAddress)
                {
                    if (oBP.Addresses.Count > 1 || !oBP.Addresses.AddressName.Equals(""))
                        oBP.Addresses.Add();
                }

                oBP.Addresses.AddressName = card.NumCard.ToString().PadLeft(6, '0');
                oBP.Addresses.AddressType = BoAddressType.bo_ShipTo;
                oBP.Addresses.Street = strVia;
                oBP.Addresses.City = strCity;
                oBP.Addresses.State = strState;
                oBP.Addresses.Country = strCountry;
                oBP.Addresses.ZipCode = strZipCode;
                oBP.Addresses.StreetNo = strCivico;

                // salvo il dettaglio del cliente
                oBP.ContactEmployees.Name = CONTATTO;
                // The contact data mirror CreateBP, including the birth-date and gender rules, and
                // are written to the contact line that is current at this point.
                oBP.ContactEmployees.Address = card.Via + ", " + card.NumCivico;
                oBP.ContactEmployees.Phone1 = card.Telefono;
                oBP.ContactEmployees.Phone2 = card.Telefono;
                oBP.ContactEmployees.MobilePhone = card.Cellulare;
                oBP.ContactEmployees.E_Mail = card.Email;
                oBP.ContactEmployees.FirstName = card.Nome;
                oBP.ContactEmployees.LastName = card.Cognome;
                oBP.ContactEmployees.MiddleName = card.SecNome;
                oBP.ContactEmployees.PlaceOfBirth = card.Nationality;

                if (card.DataNascita.HasValue && card.DataNascita.Value > DateTime.MinValue)
                {
                    oBP.ContactEmployees.DateOfBirth = (DateTime)card.DataNascita;
                }

                if (!string.IsNullOrEmpty(card.Sesso))
                {
                    if (card.Sesso == "M")
                    {
                        oBP.ContactEmployees.Gender = BoGenderTypes.gt_Male;
                    }
                    else if (card.Sesso == "F")
                    {
                        oBP.ContactEmployees.Gender = BoGenderTypes.gt_Female;
                    }
                    else
                    {
                        oBP.ContactEmployees.Gender = BoGenderTypes.gt_Undefined;
                    }
                }


                // Update returns 0 on success; on failure the DI API's last error code is appended
                // to "BPBLERROR05" and stored with its description.
                if (oBP.Update() != 0)
                {
                    base.ValidationErrors.Add(new ValidationError("BPBLERROR05" + company.GetLastErrorCode().ToString(), company.GetLastErrorDescription()));
                }
                else
                {
                    ret = true;
                }
            }
            else
            {
                base.ValidationErrors.Add(new ValidationError("BPBLERROR06", "Il business partner " + card.CardCode + " non esiste in archivio"));
            }

            // The release runs after both the found and the not-found branches, since the object
            // was created before GetByKey.
            if (Marshal.IsComObject(oBP)) Marshal.ReleaseComObject(oBP);
            oBP = null;
            GC.Collect();

            return ret;
        }

        /// <summary>
        /// Runs the base card creation first and returns its result unchanged. The fidelity step
        /// runs only when the base call succeeded and the connection points at one specific
        /// catalog, compared case-insensitively. Exceptions from that step are not caught here.
        /// </summary>
        public override bool CreaCard(DataRow card, Int32 SOAID, Boolean accettaDati, Boolean forzaPrefissoPIVA, Boolean forzaLunghezzaPIVA, Boolean forzaCF)
        {
            bool ret = base.CreaCard(card, SOAID, accettaDati, forzaPrefissoPIVA, forzaLunghezzaPIVA, forzaCF);

            // The catalog name is read from the connection string's Initial Catalog through
            // SqlConnectionStringBuilder.
            SqlConnectionStringBuilder strConn = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string dbName = strConn.InitialCatalog;

            // Both operands are plain booleans, so the non-short-circuit & gives the same result
            // as && here.
            if (dbName.ToLower().Equals("sbo_planetex_def") & ret)
            {
                // PopolaCard maps the DataRow to a Card so its NumCard can be put on the movement;
                // the manager is given this instance's database before use.
                CardBL card1 = BLManager.GetInstance().GetBusinessManager<CardBL>();
                card1.SetDatabase(this.database);
                Card oCard = card1.PopolaCard(card);

                // The starting movement is a manual entry, TipoMov "M" with CauMov "MANUALE", of
                // 10 points and zero value, dated at call time, with NumCas 1.
                ObjFidelity objFidelity = new ObjFidelity();
                objFidelity.TipoMov = "M";
                objFidelity.CauMov = "MANUALE";
                objFidelity.Data = DateTime.Now;
                objFidelity.Note = "Bonus iniziale";
                objFidelity.Punti = 10;
                objFidelity.Valore = 0.0m;
                objFidelity.NumCard = oCard.NumCard;
                objFidelity.NumCas = 1;

                // The outcome of InsertBuonoManuale is not used, so the return value reflects only
                // the base card creation.
                FidelityBL fidelity1 = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelity1.SetDatabase(this.database);
                fidelity1.InsertBuonoManuale(objFidelity);
            }

            return ret;
        }
    }
}
