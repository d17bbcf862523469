/*
 * Sends receipts, payments, receipt headers and revenue groups to fiscal cash registers of two
 * kinds behind one IYazarKasa interface. The public methods switch on Marka and hand off to
 * brand-specific helpers; an unhandled brand gets 0, "" or a fixed text. The Ingenico helpers use
 * GmpSampleSim DLL calls and share CurrentInterface, ACTIVE_TRX_HANDLE and m_uniqueId. Pairing
 * sets the interface, a receipt opens a transaction handle, items and payments are posted on that
 * handle, and closing prints and releases it. The Verifone helpers share EI and TranPrms, and each
 * step fills a request, sends it through EcrInterface and reads the response, so verifoneEslestir
 * must create EI first.
 */
using Newtonsoft.Json;
using PCPOSOKC;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using GmpSampleSim;

namespace TelriVo
{
    /// <summary>
    /// Every Ingenico call reads CurrentInterface and ACTIVE_TRX_HANDLE from this instance, so one
    /// instance tracks at most one open transaction.
    /// </summary>
    public class YazarKasa : IYazarKasa
    {
        /// <summary>
        /// Scratch request and response for Verifone commands. Each Verifone method reassigns
        /// ReqTag, reqMem and rspMem before sending, because a nested login or mode change
        /// overwrites whatever the caller had put here.
        /// </summary>
        private TranParams TranPrms;
        public static string PASS = "PASS_PLACEHOLDER";
        /// <summary>
        /// Set by IngenicoEslestir to the first handle that FP3_GetInterfaceHandleList returns. It
        /// stays at its default of 0 until that runs, and every Ingenico call passes it as the
        /// first argument.
        /// </summary>
        public uint CurrentInterface;
        /// <summary>
        /// 0 means no open transaction. Each path that calls FP3_Close resets it to 0, and
        /// IngenicoStartTicket treats a nonzero value as a receipt that is already open and keeps
        /// using it.
        /// </summary>
        private ulong _ACTIVE_TRX_HANDLE;
        /// <summary>
        /// Timeouts are in milliseconds and go as the last argument of the DLL calls.
        /// TIMEOUT_CARD_TRANSACTIONS is used for FP3_PrintMF and for the header change, which can
        /// hold the device much longer than ordinary steps.
        /// </summary>
        public  const int TIMEOUT_DEFAULT = 10000;          /* 10 seconds */
        public const int TIMEOUT_CARD_TRANSACTIONS = 240000;  /* 240 seconds */
        public const int TIMEOUT_ECHO = 1000;                /* 1 second */
        public const int TIMEOUT_PRINT_MF = 20000;           /* 20 seconds */
        public const int TIMEOUT_DATABASE_EXECUTE = 20000;   /* 20 seconds */
        /// <summary>
        /// Also sizes the byte buffer that GetErrorMessage fills in IngenicoHataMesajiGoster.
        /// </summary>
        public const int MAX_UNIQUE_ID = 256;
        public const string DLL_VERSION_MIN = "1602030800";
        public byte[] m_dllVersion = new byte[24];
        /// <summary>
        /// Allocated as 24 bytes per receipt in IngenicoFisGonder and passed to FP3_Start, which
        /// fills it. IngenicoStartTicket reads bytes 12 to 19 of it, and it is zeroed after a
        /// receipt is voided or closed.
        /// </summary>
        private byte[] m_uniqueId;
        public ulong ACTIVE_TRX_HANDLE { get => _ACTIVE_TRX_HANDLE; set => _ACTIVE_TRX_HANDLE = value; }

        /// <summary>
        /// Stays null in the code shown, so FP3_Start receives null with a length of 0 for it.
        /// </summary>
        private byte[] TsmSign = null;

        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread. IngenicoEslestir arms it only
        /// when pingInterval is positive.
        /// </summary>
        private Timer pingTimer = new Timer();

        /// <summary>
        /// True while a Verifone login after error "9" and the one retry that follows it run, so
        /// a login the device refuses is not tried again from inside that retry.
        /// </summary>
        private bool verifoneGirisDeneniyor;

        public PCPOSOKC.EcrInterface EI = null;
        /// <summary>
        /// EI stays null until verifoneEslestir runs, so any Verifone command before pairing has no
        /// interface to send on.
        /// </summary>
        public YazarKasa()
        {
            
        }

        /// <summary>
        /// A struct held in a field, so its members are assigned in place on TranPrms. Passing
        /// TranPrms.rspMem by ref lets SendCmd2ECR replace the response object.
        /// </summary>
        public struct TranParams
        {
            public Tags ReqTag;
            public Members reqMem;
            public Members rspMem;
            public RichTextBox rtbTranResult;
        }

        /// <summary>
        /// Returns 1 on success and 0 on failure or for an unknown brand. Marka.Vera reports
        /// success without contacting any device, and pingInterval is used only on the Ingenico
        /// path.
        /// </summary>
        public int CihazEslestir(Cihaz objCihaz, int pingInterval)
        {
            if (objCihaz.Marka == Marka.Vera)
            {
                return 1;
            }
            else if(objCihaz.Marka==Marka.Ingenico)
            {
                return IngenicoEslestir(pingInterval);
            }
            else if(objCihaz.Marka == Marka.Verifone)
            {
                return verifoneEslestir(objCihaz);
            }
            return 0;
        } 

        /// <summary>
        /// Fills a local ST_GLOBAL_XML_DATA that is then dropped. The method returns 0 whatever the
        /// DLL call reports.
        /// </summary>
        public int GetGlobalXml()
        {
            GmpSampleSim.ST_GLOBAL_XML_DATA pStGlobalXmlData = new GmpSampleSim.ST_GLOBAL_XML_DATA();
            GmpSampleSim.Json_GMPSmartDLL.FP3_GetGlobalXmlData(ref pStGlobalXmlData);
            return 0;
        }


        /// <summary>
        /// Voids every item of the open transaction and then closes it. IngenicoStartTicket calls
        /// this so that its loop can retry FP3_Start on a cleared device. If FP3_VoidAll fails, the
        /// method returns before closing, and the handle stays nonzero.
        /// </summary>
        private void FisiEkrandanSil()
        {
            uint ret;
            GmpSampleSim.ST_TICKET pStTicket = new GmpSampleSim.ST_TICKET();
            ret = GmpSampleSim.Json_GMPSmartDLL.FP3_VoidAll(CurrentInterface, ACTIVE_TRX_HANDLE, ref pStTicket, YazarKasa.TIMEOUT_DEFAULT);
            if (ret != 0)
            {
                return;
            }
            
            if (ACTIVE_TRX_HANDLE != 0)
            {
                GMPSmartDLL.FP3_Close(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                ACTIVE_TRX_HANDLE = 0;
            }

            // Zeroes the id buffer along with the handle, in the same way IngenicoFisiKapat does
            // after a normal close.
            Array.Clear(m_uniqueId, 0, m_uniqueId.Length);
        }


        /// <summary>
        /// Sends whatever ReqTag and reqMem the caller has put in TranPrms. It returns 1 when the
        /// response has no error number or has "0", and otherwise logs the code with its
        /// explanation and returns 0. A non-numeric error number makes Convert.ToInt32 throw.
        /// </summary>
        public int VerifoneSonlandir()
        {
            EI.SendCmd2ECR(TranPrms.ReqTag, TranPrms.reqMem, ref TranPrms.rspMem);
            if (TranPrms.rspMem.InternalErrNum != null)
            {
                LogaYaz("Hata KODU:"+ TranPrms.rspMem.InternalErrNum+ "HATA:"+EcrInterface.GetErrorExplain(Convert.ToInt32(TranPrms.rspMem.InternalErrNum)));
                if (TranPrms.rspMem.InternalErrNum == "0") return 1;
                else return 0;
            }
            return 1;
        }

        /// <summary>
        /// Creates a new EcrInterface on every call and replaces any earlier EI. An IP address
        /// takes precedence over a serial port. A status request then works as a connection probe,
        /// and its result is the pairing result. With neither an address nor a port, nothing is
        /// opened and 1 is returned.
        /// </summary>
        public int verifoneEslestir(Cihaz cihaz)
        {
            EI = new EcrInterface();
            EI.SetDeviceInfo("VERIFONE", "EXTDEVICEDLL", "000201");
            // For LAN
            if (cihaz.IpAdresi != "" && cihaz.IpAdresi != null)
            {
                int iRetCode = 0;
                CommMedia commMedium = new CommMedia();
                commMedium.strServerAddr = cihaz.IpAdresi;
                commMedium.iServerPort = cihaz.Port;
                try
                {
                    // Close and Open share one try block, so an exception from either one is
                    // logged and the method returns 0.
                    EI.COMM_Close();
                    iRetCode = EI.COMM_Open(COMMTYPE.CONN_SOCKET, commMedium);
                }
                catch (Exception e)
                {
                    LogaYaz(e.Message);
                    return 0;
                }

                if (iRetCode != 0)
                {
                    LogaYaz("Unable To Connected Remote Server Return Code : " + iRetCode + "\n");
                    return 0;
                }
                else
                {
                    LogaYaz("Connected To Remote Server at " + DateTime.Now + "\n");
                    // Library logging to the "Logs" folder is switched on only after the
                    // connection opens.
                    EI.SetLogStat(true, "Logs");
                    TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_STATUS;
                    TranPrms.reqMem = new Members();
                    TranPrms.rspMem = new Members();
                    return VerifoneSonlandir();
                }
            }
            else if (cihaz.SerialPort != "" && cihaz.SerialPort != null)
            {
                CommMedia commMedium = new CommMedia();
                commMedium.strSerialPort = cihaz.SerialPort;
                // Unlike the LAN branch, this open is not wrapped in try, so an exception here
                // reaches the caller.
                int iRetCode = EI.COMM_Open(COMMTYPE.CONN_COM, commMedium);
                if (iRetCode != 0)
                {
                    LogaYaz("Port Open Error Return Code : " + iRetCode + "\n");
                    return 0;
                }
                else
                {
                    LogaYaz("Port Opened at " + DateTime.Now + "\n");
                    EI.SetLogStat(true, "Logs");
                    TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_STATUS;
                    TranPrms.reqMem = new Members();
                    TranPrms.rspMem = new Members();
                    return VerifoneSonlandir();
                }
            }
            return 1;
        }

        //***VERIFONE******
        public void verifoneLogin(string id, string pass)
        {
            // Sends the cashier id and password. Whenever the response carries any error number,
            // even "0", that number is logged and a switch to mode "02" follows. That mode change
            // can itself get error "9", which leads back here only when verifoneGirisDeneniyor is
            // false.
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_CASHOP;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            TranPrms.reqMem.CashierId = id;
            TranPrms.reqMem.CashierPwd = pass;
            EI.SendCmd2ECR(TranPrms.ReqTag, TranPrms.reqMem, ref TranPrms.rspMem);
            if (TranPrms.rspMem.InternalErrNum != null)
            {
                LogaYaz("Hata KODU:" + TranPrms.rspMem.InternalErrNum + "HATA:" + EcrInterface.GetErrorExplain(Convert.ToInt32(TranPrms.rspMem.InternalErrNum)));
                VerifoneModDegistir("02");
            }
        }

        public void VerifoneModDegistir(string mod)
        {
            // Mode codes come from the callers: "02" after a login and "03" before header or
            // department changes.
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_MODE_SELECTION;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            TranPrms.reqMem.EcrMode = mod;
            EI.SendCmd2ECR(TranPrms.ReqTag, TranPrms.reqMem, ref TranPrms.rspMem);
            // Error "9" triggers a login, and the same mode change is then tried once again.
            if (TranPrms.rspMem.InternalErrNum=="9" && !verifoneGirisDeneniyor)
            {
                // The flag is set before the login, so the VerifoneModDegistir("02") that
                // verifoneLogin may trigger, and the retry below, both skip this branch. That
                // gives one login and one retry at most. finally clears the flag even when a
                // command throws.
                verifoneGirisDeneniyor = true;
                try
                {
                    verifoneLogin("00", "1234");
                    VerifoneModDegistir(mod);
                }
                finally { verifoneGirisDeneniyor = false; }
            }
            else if (TranPrms.rspMem.InternalErrNum != null)
            {
                LogaYaz("Hata KODU:" + TranPrms.rspMem.InternalErrNum + "HATA:" + EcrInterface.GetErrorExplain(Convert.ToInt32(TranPrms.rspMem.InternalErrNum)));
            }
        }

        /// <summary>
        /// Runs login, header, item lines, payments and close in that order. No step's result is
        /// checked, so a failing step does not stop the later steps.
        /// </summary>
        public void VerifoneFisGonder(Fis Fis)
        {
            verifoneLogin("00", "1234");
            verifoneBaslikYazdir(Fis);
            verifoneSatirEkle(Fis);
            verifoneOdemeYap(Fis);
            verifoneFisBitir();
        }

        public void verifoneBaslikKaydet(FisBaslik fisbaslik)
        {
            // Log in and switch to mode "03" before the header commands are sent.
            verifoneLogin("00", "1234");
            VerifoneModDegistir("03");
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_MODIFY_HEADER;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            // Lines are collected in a fixed order: the two company names, three address lines,
            // tax office, tax number and web address. Empty or null fields are skipped, and longer
            // ones are cut to their first 42 characters.
            List<string> Baslik = new List<string>();
            if (fisbaslik.FirmaAdi1 != "" && fisbaslik.FirmaAdi1 != null)
            {
                if (fisbaslik.FirmaAdi1.Length>42) Baslik.Add(fisbaslik.FirmaAdi1.Substring(0,42));
                else Baslik.Add(fisbaslik.FirmaAdi1);
            }
            if (fisbaslik.FirmaAdi2 != "" && fisbaslik.FirmaAdi2 != null)
            {
                if (fisbaslik.FirmaAdi2.Length > 42) Baslik.Add(fisbaslik.FirmaAdi2.Substring(0, 42));
                else Baslik.Add(fisbaslik.FirmaAdi2);
            }
            if (fisbaslik.Adres1 != "" && fisbaslik.Adres1 != null)
            {
                if (fisbaslik.Adres1.Length > 42) Baslik.Add(fisbaslik.Adres1.Substring(0, 42));
                else Baslik.Add(fisbaslik.Adres1);
            }
            if (fisbaslik.Adres2 != "" && fisbaslik.Adres2 != null)
            {
                if (fisbaslik.Adres2.Length > 42) Baslik.Add(fisbaslik.Adres2.Substring(0, 42));
                else Baslik.Add(fisbaslik.Adres2);
            }
            if (fisbaslik.Adres3 != "" && fisbaslik.Adres3 != null)
            {
                if (fisbaslik.Adres3.Length > 42) Baslik.Add(fisbaslik.Adres3.Substring(0, 42));
                else Baslik.Add(fisbaslik.Adres3);
            }
            if (fisbaslik.VD != "" && fisbaslik.VD != null)
            {
                if (fisbaslik.VD.Length > 42) Baslik.Add(fisbaslik.VD.Substring(0, 42));
                else Baslik.Add(fisbaslik.VD);
            }
            if (fisbaslik.VDNO != "" && fisbaslik.VDNO != null)
            {
                if (fisbaslik.VDNO.Length > 42) Baslik.Add(fisbaslik.VDNO.Substring(0, 42));
                else Baslik.Add(fisbaslik.VDNO);
            }
            if (fisbaslik.WebAdres != "" && fisbaslik.WebAdres != null)
            {
                if (fisbaslik.WebAdres.Length > 42) Baslik.Add(fisbaslik.WebAdres.Substring(0, 42));
                else Baslik.Add(fisbaslik.WebAdres);
            }
            // Numbering counts only the lines that were added, so a missing field moves the later
            // ones up. For example, with FirmaAdi1 and Adres1 set and FirmaAdi2 empty, Adres1 is
            // sent as LineNum "1".
            int SatirNo = 0;
            foreach (string h in Baslik)
            {
                if (h.Length > 0)
                {
                    // reqMem is shared by all header lines. Only HeaderText and LineNum change
                    // between sends, and each send's result is ignored.
                    TranPrms.reqMem.HeaderText = h;
                    TranPrms.reqMem.LineNum = (SatirNo++).ToString();
                    VerifoneSonlandir();
                }
            }
        }

        public void verifoneBaslikYazdir(Fis Fis)
        {
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_PRINT_HEADER;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            // FaturaMi 0 gives DocumentType "00", and FaturaMi 1 gives "02" with the identity and
            // bill numbers. Any other value leaves DocumentType unset.
            if (Fis.FaturaMi == 0) TranPrms.reqMem.DocumentType = "00";
            if (Fis.FaturaMi == 1)
            {
                TranPrms.reqMem.DocumentType = "02";
                TranPrms.reqMem.Tckn = Fis.FaturaBilgileri.TCKNo;
                TranPrms.reqMem.Vkn = Fis.FaturaBilgileri.VKNo;
                TranPrms.reqMem.BillSerialNo = Fis.FaturaBilgileri.FatNo;
            }
            TranPrms.reqMem.AddCopyCnt = "0";
            TranPrms.reqMem.TextAlignment = "00";
            // Of the values this method sets, only "02" meets this check, so invoices go out with
            // Irsaliye "0".
            if (TranPrms.reqMem.DocumentType == "02" || TranPrms.reqMem.DocumentType == "03" || TranPrms.reqMem.DocumentType == "04")
            {
                TranPrms.reqMem.Irsaliye = "0";
            }
            if (TranPrms.reqMem.DocumentType == "05" || TranPrms.reqMem.DocumentType == "07" || TranPrms.reqMem.DocumentType == "0F")
            {
                TranPrms.reqMem.Title = "Yemek Çeki";
            }
            EI.SendCmd2ECR(TranPrms.ReqTag, TranPrms.reqMem, ref TranPrms.rspMem);
            // Error "9" triggers a login, and the whole header request is then sent once again.
            if (TranPrms.rspMem.InternalErrNum == "9" && !verifoneGirisDeneniyor)
            {
                // The retry rebuilds the whole header request, because verifoneLogin has
                // overwritten TranPrms in the meantime. The flag limits this to one login and one
                // resend.
                verifoneGirisDeneniyor = true;
                try
                {
                    verifoneLogin("00", "1234");
                    verifoneBaslikYazdir(Fis);
                }
                finally { verifoneGirisDeneniyor = false; }
            }
            else if (TranPrms.rspMem.InternalErrNum != null)
            {
                LogaYaz("Hata KODU:" + TranPrms.rspMem.InternalErrNum + "HATA:" + EcrInterface.GetErrorExplain(Convert.ToInt32(TranPrms.rspMem.InternalErrNum)));
                // The reference number is logged only when the response has an error number.
                LogaYaz("RefNo: "+ TranPrms.rspMem.MidleUniqueNumber);
            }
        }

        public void verifoneFisGelirGrubuKaydet(FisGelirGruplari GelirGruplar)
        {
            // Each group is sent as its own department command. DepartmentId counts up from 0 in
            // list order, ignoring any id in the data.
            verifoneLogin("00", "1234");
            VerifoneModDegistir("03");
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_MODIFY_DEPARTMENT;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            int GelirGrupID = 0;
            foreach (FisGelirGrubu gelirGrubu in GelirGruplar.GelirGruplar)
            {
                TranPrms.reqMem.DepartmentId = GelirGrupID.ToString();
                TranPrms.reqMem.VatGroup = gelirGrubu.KDVId.ToString();
                // The name is cut to its first 20 characters. The amount and limit are zero-padded
                // to 12 digits, so a Fiyat of 1250 is sent as "000000001250".
                if (gelirGrubu.GelirGrupAdi.Length > 20) TranPrms.reqMem.ItemName = gelirGrubu.GelirGrupAdi.Substring(0, 20);
                else TranPrms.reqMem.ItemName = gelirGrubu.GelirGrupAdi;
                TranPrms.reqMem.Amount = gelirGrubu.Fiyat.ToString().PadLeft(12, '0');
                TranPrms.reqMem.DepLimitAmount = gelirGrubu.FisLimiti.ToString().PadLeft(12, '0');
                TranPrms.reqMem.UnitCode = "ADET";
                GelirGrupID++;
                VerifoneSonlandir();
            }
        }

        public void verifoneSatirEkle(Fis Fis)
        {
            // Fis.FisSatirlari holds the item lines as JSON. ProcessType and CollectionId are set
            // once and shared by every line sent below.
            var val = JsonConvert.DeserializeObject<FisSatirlari>(Fis.FisSatirlari);
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_SALE;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            TranPrms.reqMem.ProcessType = "A1";
            TranPrms.reqMem.CollectionId = "00";
            // Every line is sent, whatever its Sira. The amount is Fiyat times Adet, so 250 × 3 is
            // sent as "000000000750". DepartmentId is GelirGrupId unchanged, whereas
            // IngenicoFisGonder subtracts 1 from it.
            foreach (FisSatir FSatir in val.Satirlar)
            {
                TranPrms.reqMem.Amount = Convert.ToString(FSatir.Fiyat * FSatir.Adet).PadLeft(12, '0');
                TranPrms.reqMem.DepartmentId = FSatir.GelirGrupId.ToString();
                TranPrms.reqMem.ItemName = FSatir.UrunAdi;
                VerifoneSonlandir();
            }
        }

        public void verifoneOdemeYap(Fis Fis)
        {
            // Each payment row becomes one pay command on a shared reqMem.
            var val = JsonConvert.DeserializeObject<OdemeSatirlari>(Fis.OdemeSatirlari);
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_PAY;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            foreach (OdemeSatir OSatir in val.Satirlar)
            {
                TranPrms.reqMem.CurrIndex = "00";
                TranPrms.reqMem.Amount = Convert.ToString(OSatir.Tutar).PadLeft(12, '0');
                string odemetipi = "";
                // Only Nakit, KrediKarti and Ticket are mapped to a code. Other OdemeTip values
                // send an empty PaymentType.
                if (OSatir.OdemeTipi == OdemeTip.Nakit) odemetipi = "01";
                else if (OSatir.OdemeTipi == OdemeTip.KrediKarti) odemetipi = "02";
                else if (OSatir.OdemeTipi == OdemeTip.Ticket) odemetipi = "06";
                TranPrms.reqMem.PaymentType = odemetipi;
                VerifoneSonlandir();
            }
        }

        public void verifoneFisBitir()
        {
            // Closes the receipt with a closing free-text line.
            TranPrms.ReqTag = Tags.ECR2MON_REQTAG_VAS_CLOSE;
            TranPrms.reqMem = new Members();
            TranPrms.rspMem = new Members();
            string BaslangicMesajiGiris = "Ornek Yazilim";
            if (BaslangicMesajiGiris.Length > 0)
            {
                string BaslangicMesaji = "Örnek Yazılım";
                // FreeText is the fixed prefix "0103", then the text length as two lowercase hex
                // digits, then the text bytes in hex. "Örnek Yazılım" has 13 characters, so "0d"
                // follows the prefix. ISO-8859-9 uses one byte per character, so the character
                // count matches the byte count.
                TranPrms.reqMem.FreeText = "0103" + string.Format("{0:x2}", BaslangicMesaji.Length);
                byte[] data = Utils.GetByteArrayISO_8859_9(BaslangicMesaji);
                TranPrms.reqMem.FreeText += Utils.ByteArrayToHexString(data, data.Length);
            }
            VerifoneSonlandir();
        }


            //***INGENICO***
            private int IngenicoEslestir(int pingInterval)
        {

            // Arms the ping timer, picks the first interface, checks it with FP3_Echo and then
            // starts pairing with a fixed device identity. It returns 1 on success and 0 when the
            // echo or the pairing fails.
            LogaYaz("ingenico eşleşme start1");
            if(pingInterval>0)
            {
                // The handler is removed before it is added, so repeated pairings keep exactly one
                // subscription. Otherwise every earlier call would add one more tick callback.
                pingTimer.Tick -= new EventHandler(pingTimer_Tick);
                pingTimer.Tick += new EventHandler(pingTimer_Tick);
                pingTimer.Interval = pingInterval;
                pingTimer.Enabled = true;
            }else
                pingTimer.Enabled = false;



            // Up to 20 interface handles are listed, and the call returns how many it filled.
            uint[] interfaceList = new uint[20];
            uint connectedJsons = GmpSampleSim.GMPSmartDLL.FP3_GetInterfaceHandleList(interfaceList, (uint)interfaceList.Length);
            for (uint i = 0; i < connectedJsons; i++)
            {
                byte[] aux = new byte[64];
                GMPSmartDLL.FP3_GetInterfaceID(interfaceList[i], aux, (uint)aux.Length);
            }
             
            // When nothing is listed, interfaceList[0] still holds the array default of 0, and
            // that value goes to FP3_Echo.
            CurrentInterface = interfaceList[0];
            LogaYaz("ingenico eşleşme start");
            GmpSampleSim.ST_ECHO stEcho = new GmpSampleSim.ST_ECHO();
            uint res = Json_GMPSmartDLL.FP3_Echo(CurrentInterface, ref stEcho, YazarKasa.TIMEOUT_DEFAULT);
            if (res == 0)
            {
                LogaYaz("ecrVersion " + System.Text.Encoding.Default.GetString(stEcho.ecrVersion));
            }
            else
            {
                return 0;
            }

            // Brand, model and serial numbers are fixed strings. Only the date and time are taken
            // from the local clock, formatted as ddMMyy and HHmmss.
            var m_stPair = new GmpSampleSim.ST_GMP_PAIR();
            m_stPair.szExternalDeviceBrand = "INGENICO";
            m_stPair.szExternalDeviceModel = "IWE280";
            m_stPair.szExternalDeviceSerialNumber = "12344567";
            m_stPair.szEcrSerialNumber = "JHWE20000079";
            m_stPair.szProcOrderNumber = "000001";

            m_stPair.szProcDate = DateTime.Now.ToString("ddMMyy");
            m_stPair.szProcTime = DateTime.Now.ToString("HHmmss");

            /* Execute FP3_StartPairingInit */
            GmpSampleSim.ST_GMP_PAIR_RESP pStPairResp = new GmpSampleSim.ST_GMP_PAIR_RESP();
            res = GmpSampleSim.Json_GMPSmartDLL.FP3_StartPairingInit(CurrentInterface, ref m_stPair, ref pStPairResp, YazarKasa.TIMEOUT_DEFAULT);
            if (res == 0)
            {
                LogaYaz("DeviceSerialNum " + pStPairResp.szEcrSerialNumber);
            }
            else
            {
                IngenicoHataMesajiGoster(res);
                return 0;
            }
            System.Threading.Thread.Sleep(100);

            return 1;
        }

        private void pingTimer_Tick(object sender, EventArgs e)
        {
            // Called on every timer tick with the current interface and transaction handle,
            // including a handle of 0 when no receipt is open.
            GmpSampleSim.GMPSmartDLL.FP3_FunctionLoadBackGroundHandleToFront(CurrentInterface,ACTIVE_TRX_HANDLE,1100);
        }

        /// <summary>
        /// Shows a specific box for two known codes and then always shows and logs the generic text
        /// from the DLL. It also closes any open transaction, which is why callers simply return ""
        /// or 0 after calling it. MessageBox.Show blocks until the user closes each box.
        /// </summary>
        private void IngenicoHataMesajiGoster(uint errorCode)
        {
            // Filled by GetErrorMessage and decoded with the system default encoding. Any unused
            // zero bytes in the buffer are part of the decoded string.
            byte[] szErrorMessage = new byte[MAX_UNIQUE_ID];
            if (errorCode == 0xF020)
            {
                MessageBox.Show("Cihaz Eşleştirilmemiş. Eşleştirme işlemi yapınız.");
            }
            else if (errorCode == 0xF01B)
            {
                MessageBox.Show("YAZARKASA Cihazını Yuvasına Tekrar Yerleştiriniz.");
            }
            GMPSmartDLL.GetErrorMessage(errorCode, szErrorMessage);
            // The code is shown as at least four hex digits: 26 becomes "1A" and then "001A".
            LogaYaz("Hata Kodu = 0x" + errorCode.ToString("X2").PadLeft(4, '0') + " : " + System.Text.Encoding.Default.GetString(szErrorMessage));
            MessageBox.Show("Hata Kodu = 0x" + errorCode.ToString("X2").PadLeft(4, '0') + " : " + System.Text.Encoding.Default.GetString(szErrorMessage));
            if (ACTIVE_TRX_HANDLE != 0)
            {
                GMPSmartDLL.FP3_Close(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                ACTIVE_TRX_HANDLE = 0;
            }
        }


        /// <summary>
        /// Opens a receipt of the given type, or keeps using the one already open, and returns 16
        /// hex characters of its unique id. It returns "" after any failure, once the handle has
        /// been closed. For a receipt that is already open, the header and option flags are not
        /// sent again.
        /// </summary>
        private string IngenicoStartTicket(TTicketType ticketType)
        {

            uint ret = 0;
            /* start a new ticket */
            string UniqueFisNo;
            UInt64 pHandle = 0;
            bool fisAcik = false;
            while (true)
            {
                if (ACTIVE_TRX_HANDLE == 0)
                {
                    // For TProcessSale the id buffer is passed to FP3_Start as it stands. For
                    // other types it is zeroed first.
                    if (ticketType != TTicketType.TProcessSale)
                        Array.Clear(m_uniqueId, 0, m_uniqueId.Length);

                    byte[] aomm = System.Text.Encoding.Default.GetBytes("testdata");
                    ret = GmpSampleSim.GMPSmartDLL.FP3_Start(CurrentInterface, ref pHandle, 0, m_uniqueId, m_uniqueId.Length, TsmSign, TsmSign == null ? 0 : TsmSign.Length, aomm, aomm.Length, YazarKasa.TIMEOUT_DEFAULT);
                    // The handle is stored before ret is checked, so a failed start that still
                    // returned a handle is closed by the error path below.
                    ACTIVE_TRX_HANDLE = pHandle;
                    LogaYaz("StartTicket Cevap:" + ret);

                    if (ret != 0x0820)
                    {
                        break;
                    }
                    else
                    {
                        // If FisiEkrandanSil cannot void, the handle stays nonzero, and the next
                        // pass takes the else branch with ret still nonzero, so the error path
                        // below closes the handle. A successful void leaves the handle at 0, and
                        // FP3_Start is tried again.
                        FisiEkrandanSil();
                    }
                }
                else
                {
                    fisAcik = true;
                    break;
                }
                

            }
            if (ret == 0 && !fisAcik) ret = GmpSampleSim.GMPSmartDLL.FP3_TicketHeader(CurrentInterface, ACTIVE_TRX_HANDLE, ticketType, YazarKasa.TIMEOUT_DEFAULT);
            if (ret == 0 && !fisAcik)
            {
                ulong ptOptionFlags = 0;
                ret = GmpSampleSim.GMPSmartDLL.FP3_OptionFlags(CurrentInterface, ACTIVE_TRX_HANDLE, ref ptOptionFlags, 0x07, 0, YazarKasa.TIMEOUT_DEFAULT);
            }
            if (ret != 0)
            {
                IngenicoHataMesajiGoster(ret);
                // IngenicoHataMesajiGoster has normally zeroed the handle already, so this close
                // runs only if it is still set.
                if (ACTIVE_TRX_HANDLE != 0)
                {
                    GMPSmartDLL.FP3_Close(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                    ACTIVE_TRX_HANDLE = 0;
                }
                return "";
            }
            else
            {

                LogaYaz("StartTicket Fis HEX:" + BitConverter.ToString(m_uniqueId));
                // BitConverter.ToString turns 24 bytes into 48 hex digits joined by dashes. Once
                // the dashes are removed, characters 24 to 39 are bytes 12 to 19, so m_uniqueId
                // must hold at least 20 bytes.
                UniqueFisNo = BitConverter.ToString(m_uniqueId).Replace("-", "").Substring(24, 16);
                LogaYaz("StartTicket Fis No:" + UniqueFisNo);
                return UniqueFisNo;
            }
        }

        /// <summary>
        /// Parses each pair of hex digits into one byte and copies the bytes into Out_byteArr, so
        /// "0A0B0C" gives 0x0A, 0x0B and 0x0C. An odd trailing digit is dropped. byteArrLen is not
        /// read, so Out_byteArr must already hold s.Length / 2 bytes.
        /// </summary>
        private void ConvertStringToHexArray(string s, ref byte[] Out_byteArr, int byteArrLen)
        {
            byte[] array = new byte[s.Length / 2];
            for (int i = 0; i < array.Length; i++)
            {
                string ss = s.Substring(i * 2, 2);
                array[i] = Convert.ToByte(ss, 16);
            }
            Array.Copy(array, 0, Out_byteArr, 0, array.Length);

        }

        /// <summary>
        /// Null becomes an empty string. It copies as many bytes as str has characters, and arrLen
        /// is not checked, so a longer string makes Array.Copy throw.
        /// </summary>
        private void ConvertAscToByteArray(string str, ref byte[] arr, int arrLen)
        {
            if (str == null) str = "";
            Array.Copy(System.Text.Encoding.Default.GetBytes(str), 0, arr, 0, str.Length);
        }

        /// <summary>
        /// Prints one complete receipt. It resets the id buffer, parses the item and payment JSON,
        /// and opens a meal-voucher, invoice or plain sale receipt depending on the two flags. It
        /// then posts the items and payments and closes the receipt. It returns "Fatura" for an
        /// invoice, the hex id otherwise, and "" on any failure.
        /// </summary>
        private string IngenicoFisGonder(Fis FisYapisi)
        {
                uint ret;
                string UniqueTicketId = "";
                ushort u16CurrencyCode = (ushort)ECurrency.CURRENCY_TL;
                byte u8UnitType = 0;
                byte u8CountPrecition = 0;
                m_uniqueId = new byte[24];

                Array.Clear(m_uniqueId, 0, m_uniqueId.Length);

                LogaYaz("Fiş Yazdırma Başlıyor");

                LogaYaz("Fiş Satırlar:" + JsonConvert.SerializeObject(FisYapisi));

                var FisSatirlar = JsonConvert.DeserializeObject<FisSatirlari>(FisYapisi.FisSatirlari);
                var OdemeSatirlari = JsonConvert.DeserializeObject<OdemeSatirlari>(FisYapisi.OdemeSatirlari);

                GmpSampleSim.ST_TICKET m_stTicket = new GmpSampleSim.ST_TICKET();
                string TicketMode = "";
                // Only the combinations 1/0, 0/1 and 0/0 open a receipt. With both flags at 1,
                // TicketMode stays "" and the method returns "".
                if (FisYapisi.YemekCekiMi == 1 && FisYapisi.FaturaMi == 0)
                {
                    TicketMode = IngenicoStartTicket(TTicketType.TYemekceki);
                }
                if (FisYapisi.FaturaMi == 1 && FisYapisi.YemekCekiMi == 0)
                {

                    LogaYaz("Fatura Başlıyor");
                    GmpSampleSim.ST_INVIOCE_INFO pStInfo = new GmpSampleSim.ST_INVIOCE_INFO();
                    ulong pHandle = 0;
                    pStInfo.source = (byte)FisYapisi.FaturaBilgileri.FTip;

                    LogaYaz("Fatura Başlıyor FTip");
                    pStInfo.currency = FisYapisi.FaturaBilgileri.Doviz;
                    pStInfo.no = new byte[25];
                    ConvertAscToByteArray(FisYapisi.FaturaBilgileri.FatNo, ref pStInfo.no, pStInfo.no.Length);

                    pStInfo.tck_no = new byte[12];
                    if (FisYapisi.FaturaBilgileri.TCKNo != null && FisYapisi.FaturaBilgileri.TCKNo != "" && FisYapisi.FaturaBilgileri.TCKNo != "null")
                    {
                        LogaYaz("Fatura Başlıyor FatNo [" + FisYapisi.FaturaBilgileri.TCKNo + "]");
                        ConvertAscToByteArray(FisYapisi.FaturaBilgileri.TCKNo, ref pStInfo.tck_no, pStInfo.tck_no.Length);
                    }

                    pStInfo.vk_no = new byte[12];
                    LogaYaz("Fatura Başlıyor TCKNo");
                    if (FisYapisi.FaturaBilgileri.VKNo != null && FisYapisi.FaturaBilgileri.VKNo != "" && FisYapisi.FaturaBilgileri.VKNo != "null")
                        ConvertAscToByteArray(FisYapisi.FaturaBilgileri.VKNo, ref pStInfo.vk_no, pStInfo.vk_no.Length);
                    LogaYaz("Fatura Başlıyor 2");
                    pStInfo.date = new byte[3];
                    // The day, the month and the last two year digits make six digits. Each pair
                    // is parsed as hex, so the digits 1 and 5 become byte 0x15, and Array.Reverse
                    // then puts the bytes in year, month, day order.
                    string pstr_date = FisYapisi.FaturaBilgileri.Tarih.Day.ToString().PadLeft(2, '0') + FisYapisi.FaturaBilgileri.Tarih.Month.ToString().PadLeft(2, '0') + FisYapisi.FaturaBilgileri.Tarih.Year.ToString().Substring(2, 2).PadLeft(2, '0');
                    ConvertStringToHexArray(pstr_date, ref pStInfo.date, 3);
                    Array.Reverse(pStInfo.date);
                    if (FisYapisi.FaturaBilgileri.Irsaliye == 1)
                        pStInfo.flag |= (uint)EInvoiceFlags.INVOICE_FLAG_IRSALIYE;
                    // An invoice reuses a transaction that is already open and starts one only
                    // when none is open.
                    if (ACTIVE_TRX_HANDLE == 0)
                    {
                        LogaYaz("Fatura FiscalPrinter_GetHandle");

                        ret = GmpSampleSim.GMPSmartDLL.FP3_Start(CurrentInterface, ref pHandle, 0, m_uniqueId, m_uniqueId.Length, TsmSign, TsmSign == null ? 0 : TsmSign.Length, null, 0, YazarKasa.TIMEOUT_DEFAULT);
                        ACTIVE_TRX_HANDLE = pHandle;
                        if (ret != 0) { IngenicoHataMesajiGoster(ret); return ""; }

                        ulong ptOptionFlags = 0;
                        ret = GmpSampleSim.GMPSmartDLL.FP3_OptionFlags(CurrentInterface, ACTIVE_TRX_HANDLE, ref ptOptionFlags, 0x07, 0, YazarKasa.TIMEOUT_DEFAULT);
                       if (ret != 0) { IngenicoHataMesajiGoster(ret); return ""; }
                    }
                    LogaYaz("stInvoiceInfo " + JsonConvert.SerializeObject(pStInfo));

                    ret = GmpSampleSim.Json_GMPSmartDLL.FP3_SetInvoice(CurrentInterface, ACTIVE_TRX_HANDLE, ref pStInfo, ref m_stTicket, YazarKasa.TIMEOUT_DEFAULT);
                    LogaYaz("Fatura FiscalPrinter_SetInvoice " + ret);
                    if (ret != 0)
                    {
                        IngenicoHataMesajiGoster(ret);
                        return "";
                    }
                    TicketMode = "Fatura";

                    ret = GmpSampleSim.GMPSmartDLL.FP3_TicketHeader(CurrentInterface, ACTIVE_TRX_HANDLE, GmpSampleSim.TTicketType.TInvoice, YazarKasa.TIMEOUT_DEFAULT);
                    LogaYaz("Fatura FiscalPrinter_TicketHeader " + ret);
                    // Besides 0, this one return code from the header call is also treated as
                    // success.
                    if (ret != 0 && ret != 0x081E)
                    {
                        IngenicoHataMesajiGoster(ret);
                        return "";
                    }
                }
                if (FisYapisi.FaturaMi == 0 && FisYapisi.YemekCekiMi == 0)
                    TicketMode = IngenicoStartTicket(TTicketType.TProcessSale);
                LogaYaz(".." + TicketMode);
                if (TicketMode == "")
                {
                    return "";
                }
                else
                {
                    if (ACTIVE_TRX_HANDLE == 0)
                    {
                        return "";
                    }
                    else
                    {

                        // Only rows with Sira above 0 are posted. deptIndex turns the group id
                        // into an index counted from 0: GelirGrupId 1 gives index 0, while 0 wraps
                        // to 255 through the byte cast.
                        for (int SatirIndex = 0; SatirIndex < FisSatirlar.Satirlar.Length; SatirIndex++)
                        {
                            if (FisSatirlar.Satirlar[SatirIndex].Sira > 0)
                            {
                                GmpSampleSim.ST_ITEM stItem = new GmpSampleSim.ST_ITEM();
                                GmpSampleSim.ST_TICKET m_stTicketItemSale = new GmpSampleSim.ST_TICKET();
                                stItem.type = 1;
                                stItem.subType = 0;
                                stItem.currency = u16CurrencyCode;
                                stItem.unitType = u8UnitType;
                                stItem.pluPriceIndex = 0;
                                stItem.countPrecition = u8CountPrecition;
                                stItem.barcode = UniqueTicketId;
                                stItem.deptIndex = (byte)(FisSatirlar.Satirlar[SatirIndex].GelirGrupId - 1);
                                stItem.amount = (uint)FisSatirlar.Satirlar[SatirIndex].Fiyat;
                                stItem.count = (uint)FisSatirlar.Satirlar[SatirIndex].Adet;
                                stItem.name = FisSatirlar.Satirlar[SatirIndex].UrunAdi;
                                // FaturaBilgileri is read for every receipt type. If it is null,
                                // this throws, and FisGonder catches the exception and closes the
                                // handle.
                                stItem.tckno = FisYapisi.FaturaBilgileri.TCKNo;
                                stItem.invoiceNo = FisYapisi.FaturaBilgileri.FatNo;
                                ret = GmpSampleSim.Json_GMPSmartDLL.FP3_ItemSale(CurrentInterface, ACTIVE_TRX_HANDLE, ref stItem, ref m_stTicketItemSale, YazarKasa.TIMEOUT_DEFAULT);
                                LogaYaz("stItem " + JsonConvert.SerializeObject(stItem));
                                LogaYaz("m_stTicket " + JsonConvert.SerializeObject(m_stTicket));
                                LogaYaz("FiscalPrinter_ItemSale " + ret);
                                if (ret != 0)
                                {
                                    IngenicoHataMesajiGoster(ret);
                                    return "";
                                }
                            }
                        }

                        // Each payment row calls IngenicoOdemeGonder, which runs FP3_Pretotal
                        // again before its payment. The first payment that fails stops the receipt
                        // with "".
                        for (int i = 0; i < OdemeSatirlari.Satirlar.Length; i++)
                        {
                            ret = Convert.ToUInt32(IngenicoOdemeGonder(OdemeSatirlari.Satirlar[i].OdemeTipi, OdemeSatirlari.Satirlar[i].Tutar));
                            if (ret == 0) { return ""; }
                        }



                        // FisiKapat goes to IngenicoFisiKapat for this brand. Its result of 1
                        // means the receipt was printed and closed.
                        ret = Convert.ToUInt32(FisiKapat(FisYapisi.CihazMarka));
                        if (ret == 1)
                        {
                                return TicketMode;
                        }
                        else
                        {
                                return "";
                        }
                    }

                }
        }

        /// <summary>
        /// Posts one payment on the open transaction. It calls FP3_Pretotal, whose result is only
        /// logged, builds one payment request for the OdemeTip and sends it with a 120-second
        /// timeout. It returns 1 on success and 0 on failure.
        /// </summary>
        private int IngenicoOdemeGonder(OdemeTip OdemeTipi, int Tutar)
        {

            uint ret;
            GmpSampleSim.ST_TICKET m_stTicket = new GmpSampleSim.ST_TICKET();

            LogaYaz("Ödeme Başla");
            ret = GmpSampleSim.Json_GMPSmartDLL.FP3_Pretotal(CurrentInterface, ACTIVE_TRX_HANDLE, ref m_stTicket, TIMEOUT_DEFAULT);
            LogaYaz("Ödeme Cevap " + ret);



            GmpSampleSim.ST_PAYMENT_REQUEST[] pstPaymentsRequest = new GmpSampleSim.ST_PAYMENT_REQUEST[1];
            for (int i = 0; i < pstPaymentsRequest.Length; i++)
            {
                pstPaymentsRequest[i] = new GmpSampleSim.ST_PAYMENT_REQUEST();
            }

            if (OdemeTipi == OdemeTip.Nakit)
            {

                pstPaymentsRequest[0].typeOfPayment = 0x01;
                pstPaymentsRequest[0].subtypeOfPayment = 0x00;

            }
            else if (OdemeTipi == OdemeTip.KrediKarti)
            {
                pstPaymentsRequest[0].typeOfPayment = 0x04;
                pstPaymentsRequest[0].subtypeOfPayment = 0x01;
                pstPaymentsRequest[0].bankBkmId = 0;
                pstPaymentsRequest[0].numberOfinstallments = 0;
                pstPaymentsRequest[0].rawData = System.Text.Encoding.Default.GetBytes("RawData from ZENTATOR for the payment application");
                pstPaymentsRequest[0].rawDataLen = (UInt16)pstPaymentsRequest[0].rawData.Length;
            }
            else if (OdemeTipi == OdemeTip.Ticket)
            {
                    // For Ticket, the installed payment applications are read first, up to 24
                    // entries.
                    GmpSampleSim.ST_PAYMENT_APPLICATION_INFO[] pstPaymentsAppInfo = new GmpSampleSim.ST_PAYMENT_APPLICATION_INFO[24];
                    for (int i = 0; i < pstPaymentsAppInfo.Length; i++)
                    {
                        pstPaymentsAppInfo[i] = new GmpSampleSim.ST_PAYMENT_APPLICATION_INFO();
                    }

                    byte u8NumberOfRegisteredVasApplications = 24;
                    byte u8NumberOfVasApplications = 0;

                    ret = GmpSampleSim.Json_GMPSmartDLL.FP3_GetVasApplicationInfo(CurrentInterface, ref u8NumberOfRegisteredVasApplications, ref u8NumberOfVasApplications, ref pstPaymentsAppInfo, 8);
                    if (ret != 0)
                    {
                        IngenicoHataMesajiGoster(ret);
                        return 0;
                    }

                    // When no application is found, a message is shown, but the request keeps its
                    // default fields and is still sent below.
                    if (u8NumberOfVasApplications == 0)
                        MessageBox.Show("ÖKC Üzerinde Ödeme Uygulanaması Bulunamadı", "HATA", MessageBoxButtons.OK);
                    else
                    {
                        pstPaymentsRequest[0].typeOfPayment = 8;
                        pstPaymentsRequest[0].numberOfinstallments = 0;
                        pstPaymentsRequest[0].bankBkmId = 52619;
                        pstPaymentsRequest[0].subtypeOfPayment = 0;
                        pstPaymentsRequest[0].rawData = System.Text.Encoding.Default.GetBytes("RawData from ZENTATOR for the payment application");
                        pstPaymentsRequest[0].rawDataLen = (UInt16)pstPaymentsRequest[0].rawData.Length;
                    }
                
            }
            else if (OdemeTipi == OdemeTip.Avans)
            {
                pstPaymentsRequest[0].typeOfPayment = 0x100;
                pstPaymentsRequest[0].numberOfinstallments = 0;


            }
            else if (OdemeTipi == OdemeTip.BankaOdeme)
            {
                pstPaymentsRequest[0].typeOfPayment = 0x800;
                pstPaymentsRequest[0].numberOfinstallments = 0;




            }
            // Tutar is cast to uint unchanged, so the unit is whatever the caller uses.
            pstPaymentsRequest[0].payAmount = (uint)Tutar;
            pstPaymentsRequest[0].stCard = "";
            pstPaymentsRequest[0].payAmountCurrencyCode = (ushort)ECurrency.CURRENCY_TL;
            GmpSampleSim.ST_TICKET pStTicketPayment = new GmpSampleSim.ST_TICKET();
            ret = GmpSampleSim.Json_GMPSmartDLL.FP3_Payment(CurrentInterface, ACTIVE_TRX_HANDLE, ref pstPaymentsRequest[0], ref pStTicketPayment, 120000);
            LogaYaz("Ödeme FiscalPrinter_Payment Cevap " + ret);
            if (ret != 0)
            {
                IngenicoHataMesajiGoster(ret);
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// Runs the closing steps in order: totals and payments, the step before the fiscal footer,
        /// the fiscal footer with the longer timeout, and then the close. The first failure shows
        /// the error, which also closes the handle, and returns 0. Without an open handle it
        /// returns 0 and makes no device call.
        /// </summary>
        private int IngenicoFisiKapat() {



            if (ACTIVE_TRX_HANDLE != 0)
            {

                uint ret = GmpSampleSim.GMPSmartDLL.FP3_PrintTotalsAndPayments(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                if (ret != 0)
                {
                    IngenicoHataMesajiGoster(ret);
                    return 0;
                }
                ret = GmpSampleSim.GMPSmartDLL.FP3_PrintBeforeMF(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                if (ret != 0)
                {
                    IngenicoHataMesajiGoster(ret);
                    return 0;
                }
                ret = GmpSampleSim.GMPSmartDLL.FP3_PrintMF(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_CARD_TRANSACTIONS);
                if (ret != 0)
                {
                    IngenicoHataMesajiGoster(ret);
                    return 0;
                }
                Array.Clear(m_uniqueId, 0, m_uniqueId.Length);
                ret = GMPSmartDLL.FP3_Close(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                if (ret != 0)
                {
                    IngenicoHataMesajiGoster(ret);
                    return 0;
                }
                ACTIVE_TRX_HANDLE = 0;
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Copies the header fields unchanged, without the 42-character cut of the Verifone path,
        /// and sends them with the manager password. It returns 1 on success and 0 after showing
        /// the error.
        /// </summary>
        private int IngenicoFisBaslikKaydet(FisBaslik FBaslik)
        {
            GmpSampleSim.ST_TICKET_HEADER m_ticketHeader = new GmpSampleSim.ST_TICKET_HEADER();
            ushort replyCode = 0;
            ushort lengthEcho = 0;
            LogaYaz("Fiş Başlık:" + JsonConvert.SerializeObject(FBaslik));
            m_ticketHeader.szMerchName1 = FBaslik.FirmaAdi1;
            m_ticketHeader.szMerchName2 = FBaslik.FirmaAdi2;
            m_ticketHeader.szMerchAddr1 = FBaslik.Adres1;
            m_ticketHeader.szMerchAddr2 = FBaslik.Adres2;
            m_ticketHeader.szMerchAddr3 = FBaslik.Adres3;
            m_ticketHeader.VATOffice = FBaslik.VD;
            m_ticketHeader.VATNumber = FBaslik.VDNO;
            m_ticketHeader.MersisNo = FBaslik.MersisNo;
            m_ticketHeader.TicariSicilNo = FBaslik.TicSicilNo;
            m_ticketHeader.WebAddress = FBaslik.WebAdres;


            uint ret = GmpSampleSim.Json_GMPSmartDLL.FP3_FunctionChangeTicketHeader(CurrentInterface, FBaslik.YoneticiSifre, ref replyCode, ref lengthEcho, ref m_ticketHeader, YazarKasa.TIMEOUT_CARD_TRANSACTIONS);
            LogaYaz("Fiş Başlık Sonuc " + ret);
            if (ret == 0)
            {
                return 1;

            }
            else
            {
                IngenicoHataMesajiGoster(ret);
                return 0;
            }
        }



        /// <summary>
        /// Rates are compared after multiplying by 100, so a Tax of 18 matches a taxRate of 1800.
        /// It returns the first matching index, or 0 when none matches, so an unknown rate gets the
        /// rate at index 0.
        /// </summary>
        private int IngenicoGetTaxIndex(int Tax, GmpSampleSim.ST_TAX_RATE[] stTaxRates)
        {
            for (int j = 0; j < stTaxRates.Length; j++)
            {
                LogaYaz((Tax * 100) + " = " + stTaxRates[j].taxRate);
                if (Tax * 100 == stTaxRates[j].taxRate)
                {
                    LogaYaz((Tax * 100) + " => " + j);
                    return j;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the device's tax rates, maps each group to a department slot in list order and
        /// always sends all 12 slots. Slots without a group keep their default values. More than 12
        /// groups make pstDep[i] throw IndexOutOfRangeException.
        /// </summary>
        private int IngenicoFisGelirGrubuKaydet(FisGelirGruplari GelirGruplar)
        {
            GmpSampleSim.ST_DEPARTMENT[] pstDep = new GmpSampleSim.ST_DEPARTMENT[12];
            GmpSampleSim.ST_TAX_RATE[] stTaxRates = new GmpSampleSim.ST_TAX_RATE[8];
            uint ret = 0;
            int pu8NumberOfTaxRates = 0;
            int pu8TotalsetTaxrates = 0;
            ret = GmpSampleSim.Json_GMPSmartDLL.FP3_GetTaxRates(CurrentInterface, ref pu8NumberOfTaxRates, ref pu8TotalsetTaxrates, ref stTaxRates, (byte)stTaxRates.Length);
            LogaYaz(JsonConvert.SerializeObject(stTaxRates));
            if (ret != 0)
            {
                IngenicoHataMesajiGoster(ret);
                return 0;
            }
            for (int i1 = 0; i1 < pstDep.Length; i1++)
            {
                pstDep[i1] = new GmpSampleSim.ST_DEPARTMENT();
            }
            for (int i = 0; i < GelirGruplar.GelirGruplar.Length; i++)
            {
                int KDVIndex = IngenicoGetTaxIndex(GelirGruplar.GelirGruplar[i].KDVOran, stTaxRates);
                pstDep[i].u8TaxIndex = Convert.ToByte(KDVIndex);
                pstDep[i].szDeptName = String.IsNullOrEmpty(GelirGruplar.GelirGruplar[i].GelirGrupAdi) ? "" : GelirGruplar.GelirGruplar[i].GelirGrupAdi;
                pstDep[i].iUnitType = GmpSampleSim.EItemUnitTypes.ITEM_NUMBER;
                pstDep[i].u64Price = GelirGruplar.GelirGruplar[i].Fiyat;
                pstDep[i].iCurrencyType = GmpSampleSim.ECurrency.CURRENCY_TL;
                pstDep[i].u64Limit = GelirGruplar.GelirGruplar[i].FisLimiti;

            }
            ret = GmpSampleSim.Json_GMPSmartDLL.FP3_SetDepartments(CurrentInterface, ref pstDep, 12, GelirGruplar.YoneticiSifresi);
            if (ret != 0)
            {
                IngenicoHataMesajiGoster(ret);
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the 12 department slots as JSON on success, or "hata :" followed by the code, so
        /// callers tell the two apart by that prefix.
        /// </summary>
        private string ingenicoFisGelirGrubuGetir()
        {
            GmpSampleSim.ST_DEPARTMENT[] pstDep = new GmpSampleSim.ST_DEPARTMENT[12];
            
            uint ret = 0;
            int pu8NumberOfdeps = 0;
            int pu8Totaldeps = 0;
            LogaYaz("11");
            ret = GmpSampleSim.Json_GMPSmartDLL.FP3_GetDepartments(CurrentInterface, ref pu8NumberOfdeps, ref pu8Totaldeps, ref pstDep, 12);
            if (ret == 0)
            {
                return JsonConvert.SerializeObject(pstDep);
            }
            return "hata :" + ret;
        }
       

        /// <summary>
        /// Appends one timestamped line to Log_yyyyMMdd.txt in the working directory. The file is
        /// opened and closed on every call, so each line is on disk when the call returns.
        /// </summary>
        private void LogaYaz(string Bilgi)
        {
            StreamWriter sw = File.AppendText("Log_" + DateTime.Today.ToString("yyyyMMdd") + ".txt");
            sw.WriteLine("[" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "] " + Bilgi);
            sw.Close();
        }

        /// <summary>
        /// Verifone always returns "Verifone", whatever the terminal replies. Any exception is logged,
        /// and the open Ingenico transaction is closed, so the next receipt starts a new one.
        /// </summary>
        public string FisGonder(Fis FisYapisi)
        {
            // The whole Fis is logged before the brand is chosen.
            LogaYaz(JsonConvert.SerializeObject(FisYapisi));
            try
            {
                if (FisYapisi.CihazMarka == Marka.Ingenico)
                {
                    return IngenicoFisGonder(FisYapisi);
                }
                else if(FisYapisi.CihazMarka == Marka.Verifone)
                {
                    VerifoneFisGonder(FisYapisi);
                    return "Verifone";
                }
                return "";
            }
            catch(Exception ex)
            {
                LogaYaz(ex.Message);
                // Any exception from either brand ends up here. The Ingenico handle is closed and
                // zeroed, so the next receipt starts a new transaction.
                if (ACTIVE_TRX_HANDLE != 0)
                    GMPSmartDLL.FP3_Close(CurrentInterface, ACTIVE_TRX_HANDLE, YazarKasa.TIMEOUT_DEFAULT);
                ACTIVE_TRX_HANDLE = 0;
                return "";
            }
        }

        /// <summary>
        /// Only the Ingenico path posts payments, and it posts them on the currently open handle.
        /// Other brands get 0.
        /// </summary>
        public int OdemeGonder(Marka CihazMarka, OdemeTip OdemeTipi, int Tutar)
        {
            if (CihazMarka == Marka.Ingenico)
            {
                return IngenicoOdemeGonder(OdemeTipi,Tutar);
            }
            return 0;
        }

        /// <summary>
        /// Only the Ingenico path has a close step. Other brands get 0.
        /// </summary>
        public int FisiKapat(Marka CihazMarka)
        {
            if (CihazMarka == Marka.Ingenico)
            {
                return IngenicoFisiKapat();
            }
            return 0;
        }

        /// <summary>
        /// Returns the Ingenico result as it is. The Verifone path returns 1 whatever its commands
        /// report.
        /// </summary>
        public int FisBaslikKaydet(Marka CihazMarka, FisBaslik FBaslik)
        {
            if (CihazMarka == Marka.Ingenico)
            {
                return IngenicoFisBaslikKaydet(FBaslik);
            }
            else if(CihazMarka == Marka.Verifone)
            {
                verifoneBaslikKaydet(FBaslik);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// GelirGruplar arrives as JSON and is parsed inside each brand branch, so a parse error is
        /// thrown only for a known brand.
        /// </summary>
        public int FisGelirGrubuKaydet(Marka CihazMarka, string GelirGruplar)
        {
            if (CihazMarka == Marka.Ingenico)
            {
                FisGelirGruplari GG = JsonConvert.DeserializeObject<FisGelirGruplari>(GelirGruplar);
                return IngenicoFisGelirGrubuKaydet(GG);
            }
            else if(CihazMarka == Marka.Verifone)
            {
                FisGelirGruplari GG = JsonConvert.DeserializeObject<FisGelirGruplari>(GelirGruplar);
                verifoneFisGelirGrubuKaydet(GG);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Only the Ingenico path can read departments. Other brands get the fixed text "Marka
        /// Boş".
        /// </summary>
        public string FisGelirGrubuGetir(Marka CihazMarka)
        {
            if(CihazMarka == Marka.Ingenico)
            {
                return ingenicoFisGelirGrubuGetir();
            }
            return "Marka Boş";
        }




    }
}
