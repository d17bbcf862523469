// STAND-IN for the Ingenico vendor's GmpSampleSim wrapper (GMPSmartDLL, Json_GMPSmartDLL), its
// native DLL and the register behind it, which can't be had here. It plays one paired register in
// memory, compiled into the library, with only the members and fields that TelriVo.YazarKasa uses.
// Settings (environment variables): INGENICO_SIFRE, the register's manager password (default
// "0000"); INGENICO_JURNAL, the journal text file that FP3_PrintMF appends each receipt to
// (default Ingenico_Jurnal.txt in the working directory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace GmpSampleSim
{
    public enum TTicketType
    {
        TProcessSale,
        TYemekceki,
        TInvoice
    }

    public struct ST_GLOBAL_XML_DATA
    {
    }
    /// <summary>
    /// Has no fields in this stub, so calls that take a ref ST_TICKET hand nothing back in it,
    /// whereas the vendor's structure carries the ticket's running data filled in by those calls.
    /// </summary>
    public struct ST_TICKET
    {
    }
    public struct ST_PAYMENT_APPLICATION_INFO
    {
    }
    public struct ST_ECHO
    {
        public byte[] ecrVersion;
    }
    public struct ST_GMP_PAIR
    {
        public string szExternalDeviceBrand;
        public string szExternalDeviceModel;
        public string szExternalDeviceSerialNumber;
        public string szEcrSerialNumber;
        public string szProcOrderNumber;
        public string szProcDate;
        public string szProcTime;
    }
    public struct ST_GMP_PAIR_RESP
    {
        public string szEcrSerialNumber;
    }
    public struct ST_TICKET_HEADER
    {
        public string szMerchName1;
        public string szMerchName2;
        public string szMerchAddr1;
        public string szMerchAddr2;
        public string szMerchAddr3;
        public string VATOffice;
        public string VATNumber;
        public string MersisNo;
        public string TicariSicilNo;
        public string WebAddress;
    }
    public struct ST_TAX_RATE
    {
        public ushort taxRate;
    }
    public struct ST_DEPARTMENT
    {
        public byte u8TaxIndex;
        public string szDeptName;
        public EItemUnitTypes iUnitType;
        public ulong u64Price;
        public ECurrency iCurrencyType;
        public ulong u64Limit;
    }
    public struct ST_INVIOCE_INFO
    {
        public byte source;
        public ushort currency;
        public byte[] no;
        public byte[] tck_no;
        public byte[] vk_no;
        public byte[] date;
        public uint flag;
    }
    public struct ST_ITEM
    {
        public byte type;
        public byte subType;
        public ushort currency;
        public byte unitType;
        public byte pluPriceIndex;
        public byte countPrecition;
        public string barcode;
        public byte deptIndex;
        public uint amount;
        public uint count;
        public string name;
        public string tckno;
        public string invoiceNo;
    }
    public struct ST_PAYMENT_REQUEST
    {
        public uint typeOfPayment;
        public uint subtypeOfPayment;
        public ushort bankBkmId;
        public byte numberOfinstallments;
        public byte[] rawData;
        public ushort rawDataLen;
        public uint payAmount;
        public string stCard;
        public ushort payAmountCurrencyCode;
    }

    /// <summary>
    /// The register's state and rules, shared by both wrappers.
    /// </summary>
    static class SanalKasa
    {
        public const uint ARAYUZ = 1;
        public const uint GECERSIZ_ISLEM = 0x0801, YANLIS_SIFRE = 0x0802, GECERSIZ_DEPARTMAN = 0x0803,
            GECERSIZ_ODEME = 0x0804, ODEME_EKSIK = 0x0805, GECERSIZ_ARAYUZ = 0x0806, ISLEM_ACIK = 0x0820, ESLESMEMIS = 0xF020;
        public const string SERI_NO = "SIM00000001", VERSIYON = "SIM-1.0";
        public const int YEMEK_CEKI = 8;

        public static readonly Dictionary<uint, string> HataMetinleri = new Dictionary<uint, string>
        {
            { GECERSIZ_ISLEM, "Acik olmayan islem" },
            { YANLIS_SIFRE, "Yonetici sifresi yanlis" },
            { GECERSIZ_DEPARTMAN, "Gecersiz departman" },
            { GECERSIZ_ODEME, "Gecersiz odeme tipi" },
            { ODEME_EKSIK, "Odemeler toplami karsilamiyor" },
            { GECERSIZ_ARAYUZ, "Gecersiz arayuz" },
            { ISLEM_ACIK, "Acik islem var" },
            { ESLESMEMIS, "Cihaz eslestirilmemis" }
        };
        public static readonly Dictionary<uint, string> OdemeTipleri = new Dictionary<uint, string>
        {
            { 0x01, "NAKIT" }, { 0x04, "KREDI KARTI" }, { YEMEK_CEKI, "YEMEK CEKI" }, { 0x100, "AVANS" }, { 0x800, "BANKA ODEME" }
        };
        // Tax rates are kept ×100.
        public static readonly ushort[] KdvOranlari = { 0, 100, 1000, 2000 };
        // The payment applications installed on the register, by VAS type.
        public static readonly int[] VasUygulamalari = { YEMEK_CEKI };

        public static bool Eslesti;
        public static ST_TICKET_HEADER Baslik;
        public static ST_DEPARTMENT[] Departmanlar = new ST_DEPARTMENT[12];
        public static ulong SonFisNo, SonHandle = 0x1000;
        public static Islem Acik;

        public static string Sifre
        {
            get { return Environment.GetEnvironmentVariable("INGENICO_SIFRE") ?? "0000"; }
        }

        public static uint Denetle(uint arayuz)
        {
            if (arayuz != ARAYUZ) return GECERSIZ_ARAYUZ;
            return Eslesti ? 0 : ESLESMEMIS;
        }

        public static uint Denetle(uint arayuz, ulong handle)
        {
            uint ret = Denetle(arayuz);
            if (ret == 0 && (Acik == null || Acik.Handle != handle)) ret = GECERSIZ_ISLEM;
            return ret;
        }

        public static string Tutar(ulong kurus)
        {
            return (kurus / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string Metin(byte[] veri)
        {
            return veri == null ? "" : Encoding.Default.GetString(veri).TrimEnd('\0');
        }

        public static void Yazdir(Islem islem)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("==== " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + " ====");
            foreach (string satir in new[] { Baslik.szMerchName1, Baslik.szMerchName2, Baslik.szMerchAddr1, Baslik.szMerchAddr2, Baslik.szMerchAddr3, Baslik.VATOffice, Baslik.VATNumber, Baslik.MersisNo, Baslik.TicariSicilNo, Baslik.WebAddress })
                if (!string.IsNullOrEmpty(satir)) sb.AppendLine(satir);
            sb.AppendLine(islem.Tip == TTicketType.TInvoice ? "FATURA" : islem.Tip == TTicketType.TYemekceki ? "YEMEK CEKI FISI" : "SATIS FISI");
            if (islem.Fatura.HasValue)
            {
                ST_INVIOCE_INFO f = islem.Fatura.Value;
                sb.AppendLine("FATURA NO: " + Metin(f.no));
                if (Metin(f.tck_no) != "") sb.AppendLine("TCKN: " + Metin(f.tck_no));
                if (Metin(f.vk_no) != "") sb.AppendLine("VKN: " + Metin(f.vk_no));
                // date holds year, month, day as BCD bytes.
                sb.AppendLine("FATURA TARIHI: " + f.date[2].ToString("X2") + "." + f.date[1].ToString("X2") + ".20" + f.date[0].ToString("X2"));
            }
            foreach (string satir in islem.Satirlar) sb.AppendLine(satir);
            sb.AppendLine("TOPLAM  " + Tutar(islem.Toplam));
            foreach (string satir in islem.Odemeler) sb.AppendLine(satir);
            sb.AppendLine("FIS NO: " + islem.FisNo);
            File.AppendAllText(Environment.GetEnvironmentVariable("INGENICO_JURNAL") ?? "Ingenico_Jurnal.txt", sb.ToString());
        }
    }

    class Islem
    {
        public ulong Handle, FisNo, Bayraklar, Toplam, Odenen;
        public TTicketType Tip;
        public ST_INVIOCE_INFO? Fatura;
        public List<string> Satirlar = new List<string>();
        public List<string> Odemeler = new List<string>();
    }

    public static class GMPSmartDLL
    {
        /// <summary>
        /// Always reports a single interface with handle 1, while the real library lists the
        /// interfaces actually configured.
        /// </summary>
        public static uint FP3_GetInterfaceHandleList(uint[] handleList, uint maxCount)
        {
            if (maxCount == 0) return 0;
            handleList[0] = SanalKasa.ARAYUZ;
            return 1;
        }

        /// <summary>
        /// Gives the fixed id SIM00000001 for that one handle, whereas the real call reports the
        /// connected register's own id.
        /// </summary>
        public static uint FP3_GetInterfaceID(uint hInt, byte[] id, uint maxLength)
        {
            if (hInt != SanalKasa.ARAYUZ) return SanalKasa.GECERSIZ_ARAYUZ;
            byte[] veri = Encoding.ASCII.GetBytes(SanalKasa.SERI_NO);
            Array.Copy(veri, id, Math.Min(veri.Length, (int)maxLength));
            return 0;
        }

        /// <summary>
        /// Opens a transaction and writes its 24-byte unique id: bytes 12 to 19 hold the receipt
        /// number as 16 BCD digits. While one is open, answers 0x0820 with that one's handle.
        /// </summary>
        public static uint FP3_Start(uint hInt, ref ulong pHandle, int isBackground, byte[] uniqueId, int uniqueIdLen, byte[] tsmSign, int tsmSignLen, byte[] userData, int userDataLen, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt);
            if (ret != 0) return ret;
            if (SanalKasa.Acik != null)
            {
                pHandle = SanalKasa.Acik.Handle;
                return SanalKasa.ISLEM_ACIK;
            }
            SanalKasa.Acik = new Islem { Handle = ++SanalKasa.SonHandle, FisNo = ++SanalKasa.SonFisNo };
            pHandle = SanalKasa.Acik.Handle;
            if (uniqueId != null && uniqueIdLen >= 20)
            {
                Array.Clear(uniqueId, 0, uniqueIdLen);
                string bcd = SanalKasa.Acik.FisNo.ToString("D16");
                for (int i = 0; i < 8; i++) uniqueId[12 + i] = Convert.ToByte(bcd.Substring(i * 2, 2), 16);
            }
            return 0;
        }

        public static uint FP3_TicketHeader(uint hInt, ulong hTrx, TTicketType ticketType, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret == 0) SanalKasa.Acik.Tip = ticketType;
            return ret;
        }

        public static uint FP3_OptionFlags(uint hInt, ulong hTrx, ref ulong flags, ulong flagsToSet, ulong flagsToClear, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret != 0) return ret;
            SanalKasa.Acik.Bayraklar = (SanalKasa.Acik.Bayraklar | flagsToSet) & ~flagsToClear;
            flags = SanalKasa.Acik.Bayraklar;
            return 0;
        }

        public static uint FP3_PrintTotalsAndPayments(uint hInt, ulong hTrx, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret == 0 && SanalKasa.Acik.Odenen < SanalKasa.Acik.Toplam) ret = SanalKasa.ODEME_EKSIK;
            return ret;
        }

        public static uint FP3_PrintBeforeMF(uint hInt, ulong hTrx, int timeout)
        {
            return SanalKasa.Denetle(hInt, hTrx);
        }

        public static uint FP3_PrintMF(uint hInt, ulong hTrx, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret == 0) SanalKasa.Yazdir(SanalKasa.Acik);
            return ret;
        }

        /// <summary>
        /// Ends the transaction; one that was not printed is cancelled.
        /// </summary>
        public static uint FP3_Close(uint hInt, ulong hTrx, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret == 0) SanalKasa.Acik = null;
            return ret;
        }

        public static uint FP3_FunctionLoadBackGroundHandleToFront(uint hInt, ulong hTrx, int timeout)
        {
            return hTrx == 0 ? SanalKasa.Denetle(hInt) : SanalKasa.Denetle(hInt, hTrx);
        }

        public static void GetErrorMessage(uint errorCode, byte[] szErrorMessage)
        {
            string metin;
            if (!SanalKasa.HataMetinleri.TryGetValue(errorCode, out metin)) metin = "Bilinmeyen hata";
            byte[] veri = Encoding.Default.GetBytes(metin);
            Array.Copy(veri, szErrorMessage, Math.Min(veri.Length, szErrorMessage.Length));
        }
    }

    public static class Json_GMPSmartDLL
    {
        public static uint FP3_GetGlobalXmlData(ref ST_GLOBAL_XML_DATA pStGlobalXmlData)
        {
            return SanalKasa.Eslesti ? 0 : SanalKasa.ESLESMEMIS;
        }

        public static uint FP3_Echo(uint hInt, ref ST_ECHO pStEcho, int timeout)
        {
            if (hInt != SanalKasa.ARAYUZ) return SanalKasa.GECERSIZ_ARAYUZ;
            pStEcho.ecrVersion = Encoding.ASCII.GetBytes(SanalKasa.VERSIYON);
            return 0;
        }

        public static uint FP3_StartPairingInit(uint hInt, ref ST_GMP_PAIR pStPair, ref ST_GMP_PAIR_RESP pStPairResp, int timeout)
        {
            if (hInt != SanalKasa.ARAYUZ) return SanalKasa.GECERSIZ_ARAYUZ;
            SanalKasa.Eslesti = true;
            pStPairResp.szEcrSerialNumber = SanalKasa.SERI_NO;
            return 0;
        }

        public static uint FP3_FunctionChangeTicketHeader(uint hInt, string supervisorPassword, ref ushort replyCode, ref ushort lengthEcho, ref ST_TICKET_HEADER pStTicketHeader, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt);
            if (ret == 0 && supervisorPassword != SanalKasa.Sifre) ret = SanalKasa.YANLIS_SIFRE;
            if (ret == 0) SanalKasa.Baslik = pStTicketHeader;
            return ret;
        }

        public static uint FP3_GetTaxRates(uint hInt, ref int numberOfTaxRates, ref int numberOfTotalTaxRates, ref ST_TAX_RATE[] pStTaxRates, byte maxNumberOfTaxRates)
        {
            uint ret = SanalKasa.Denetle(hInt);
            if (ret != 0) return ret;
            int adet = Math.Min(Math.Min(maxNumberOfTaxRates, pStTaxRates.Length), SanalKasa.KdvOranlari.Length);
            for (int i = 0; i < adet; i++) pStTaxRates[i].taxRate = SanalKasa.KdvOranlari[i];
            numberOfTaxRates = adet;
            numberOfTotalTaxRates = SanalKasa.KdvOranlari.Length;
            return 0;
        }

        public static uint FP3_SetDepartments(uint hInt, ref ST_DEPARTMENT[] pStDepartments, int numberOfDepartments, string supervisorPassword)
        {
            uint ret = SanalKasa.Denetle(hInt);
            if (ret == 0 && supervisorPassword != SanalKasa.Sifre) ret = SanalKasa.YANLIS_SIFRE;
            if (ret == 0 && (numberOfDepartments > SanalKasa.Departmanlar.Length || numberOfDepartments > pStDepartments.Length)) ret = SanalKasa.GECERSIZ_DEPARTMAN;
            if (ret == 0) Array.Copy(pStDepartments, SanalKasa.Departmanlar, numberOfDepartments);
            return ret;
        }

        public static uint FP3_GetDepartments(uint hInt, ref int numberOfDepartments, ref int numberOfTotalDepartments, ref ST_DEPARTMENT[] pStDepartments, int maxNumberOfDepartments)
        {
            uint ret = SanalKasa.Denetle(hInt);
            if (ret != 0) return ret;
            int adet = Math.Min(Math.Min(maxNumberOfDepartments, pStDepartments.Length), SanalKasa.Departmanlar.Length);
            Array.Copy(SanalKasa.Departmanlar, pStDepartments, adet);
            numberOfDepartments = adet;
            numberOfTotalDepartments = SanalKasa.Departmanlar.Length;
            return 0;
        }

        public static uint FP3_SetInvoice(uint hInt, ulong hTrx, ref ST_INVIOCE_INFO pStInvoiceInfo, ref ST_TICKET pStTicket, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret == 0) SanalKasa.Acik.Fatura = pStInvoiceInfo;
            return ret;
        }

        public static uint FP3_ItemSale(uint hInt, ulong hTrx, ref ST_ITEM pStItem, ref ST_TICKET pStTicket, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret != 0) return ret;
            if (pStItem.deptIndex >= SanalKasa.Departmanlar.Length) return SanalKasa.GECERSIZ_DEPARTMAN;
            ulong tutar = (ulong)pStItem.amount * pStItem.count;
            SanalKasa.Acik.Toplam += tutar;
            SanalKasa.Acik.Satirlar.Add(pStItem.name + "  " + pStItem.count + " x " + SanalKasa.Tutar(pStItem.amount) + "  " + SanalKasa.Departmanlar[pStItem.deptIndex].szDeptName + "  " + SanalKasa.Tutar(tutar));
            return 0;
        }

        public static uint FP3_Pretotal(uint hInt, ulong hTrx, ref ST_TICKET pStTicket, int timeout)
        {
            return SanalKasa.Denetle(hInt, hTrx);
        }

        /// <summary>
        /// Reports the installed payment applications of the given VAS type.
        /// </summary>
        public static uint FP3_GetVasApplicationInfo(uint hInt, ref byte numberOfTotalRecords, ref byte numberOfRecords, ref ST_PAYMENT_APPLICATION_INFO[] pStPaymentApplicationInfo, int vasType)
        {
            uint ret = SanalKasa.Denetle(hInt);
            if (ret != 0) return ret;
            numberOfRecords = (byte)Array.FindAll(SanalKasa.VasUygulamalari, t => t == vasType).Length;
            numberOfTotalRecords = (byte)SanalKasa.VasUygulamalari.Length;
            return 0;
        }

        public static uint FP3_Payment(uint hInt, ulong hTrx, ref ST_PAYMENT_REQUEST pStPaymentRequest, ref ST_TICKET pStTicket, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret != 0) return ret;
            string odeme;
            if (!SanalKasa.OdemeTipleri.TryGetValue(pStPaymentRequest.typeOfPayment, out odeme)) return SanalKasa.GECERSIZ_ODEME;
            SanalKasa.Acik.Odenen += pStPaymentRequest.payAmount;
            SanalKasa.Acik.Odemeler.Add(odeme + "  " + SanalKasa.Tutar(pStPaymentRequest.payAmount));
            return 0;
        }

        public static uint FP3_VoidAll(uint hInt, ulong hTrx, ref ST_TICKET pStTicket, int timeout)
        {
            uint ret = SanalKasa.Denetle(hInt, hTrx);
            if (ret != 0) return ret;
            SanalKasa.Acik.Satirlar.Clear();
            SanalKasa.Acik.Odemeler.Clear();
            SanalKasa.Acik.Toplam = 0;
            SanalKasa.Acik.Odenen = 0;
            return 0;
        }
    }
}
