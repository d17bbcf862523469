// STAND-IN for the Verifone vendor's PCPOSOKC assembly and the register behind it, which can't be
// had here. It plays one register in memory and opens no network connection or serial port. It
// has only the members that TelriVo.YazarKasa calls.
// Output files: the printed receipts are appended to the journal named by the VERIFONE_JURNAL
// environment variable (default Verifone_Jurnal.txt in the working directory); SetLogStat(true,
// folder) writes each request and its answer to ECR_yyyyMMdd.log in that folder. The cashier's
// password is the VERIFONE_KASIYER_SIFRE environment variable (default 1234).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace PCPOSOKC
{
    public enum COMMTYPE
    {
        CONN_SOCKET,
        CONN_COM
    }

    public enum Tags
    {
        ECR2MON_REQTAG_VAS_STATUS,
        ECR2MON_REQTAG_VAS_CASHOP,
        ECR2MON_REQTAG_VAS_MODE_SELECTION,
        ECR2MON_REQTAG_VAS_MODIFY_HEADER,
        ECR2MON_REQTAG_VAS_MODIFY_DEPARTMENT,
        ECR2MON_REQTAG_VAS_PRINT_HEADER,
        ECR2MON_REQTAG_VAS_SALE,
        ECR2MON_REQTAG_VAS_PAY,
        ECR2MON_REQTAG_VAS_CLOSE
    }

    public class CommMedia
    {
        public string strServerAddr;
        public int iServerPort;
        public string strSerialPort;
    }

    /// <summary>
    /// Request and response fields. A null field is not sent; InternalErrNum stays null on success.
    /// </summary>
    public class Members
    {
        public string InternalErrNum;
        public string CashierId;
        public string CashierPwd;
        public string EcrMode;
        public string HeaderText;
        public string LineNum;
        public string DocumentType;
        public string Tckn;
        public string Vkn;
        public string BillSerialNo;
        public string AddCopyCnt;
        public string TextAlignment;
        public string Irsaliye;
        public string Title;
        public string MidleUniqueNumber;
        public string DepartmentId;
        public string VatGroup;
        public string ItemName;
        public string Amount;
        public string DepLimitAmount;
        public string UnitCode;
        public string ProcessType;
        public string CollectionId;
        public string CurrIndex;
        public string PaymentType;
        public string FreeText;
    }

    public static class Utils
    {
        internal static readonly Encoding Turkce = Encoding.GetEncoding("ISO-8859-9");

        public static byte[] GetByteArrayISO_8859_9(string metin)
        {
            return Turkce.GetBytes(metin);
        }

        public static string ByteArrayToHexString(byte[] veri, int uzunluk)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < uzunluk; i++) sb.Append(veri[i].ToString("x2"));
            return sb.ToString();
        }
    }

    public class EcrInterface
    {
        // Error codes the register answers, as numbers and as InternalErrNum strings.
        const int BAGLANTI_HATASI = 1, BAGLANTI_YOK = 2, YANLIS_MOD = 3, KASIYER_ACIK = 4, BELGE_YOK = 5,
            GECERSIZ_ODEME = 6, ODEME_EKSIK = 7, GECERSIZ_ALAN = 8, KASIYER_YOK = 9, YANLIS_SIFRE = 10;

        static readonly Dictionary<int, string> HataMetinleri = new Dictionary<int, string>
        {
            { BAGLANTI_HATASI, "Gecersiz baglanti parametresi" },
            { BAGLANTI_YOK, "Baglanti acik degil" },
            { YANLIS_MOD, "Kasa bu islem icin dogru modda degil" },
            { KASIYER_ACIK, "Kasiyer zaten giris yapmis" },
            { BELGE_YOK, "Acik belge yok" },
            { GECERSIZ_ODEME, "Gecersiz odeme tipi" },
            { ODEME_EKSIK, "Odeme toplami karsilamiyor" },
            { GECERSIZ_ALAN, "Gecersiz alan degeri" },
            { KASIYER_YOK, "Kasiyer girisi yapilmamis" },
            { YANLIS_SIFRE, "Kasiyer sifresi yanlis" }
        };

        static readonly Dictionary<string, string> OdemeTipleri = new Dictionary<string, string>
        {
            { "01", "NAKIT" }, { "02", "KREDI KARTI" }, { "06", "YEMEK CEKI" }
        };

        // The one register: it keeps its state whatever link reaches it.
        static string kasiyer;
        static string mod = "01";
        static readonly SortedDictionary<int, string> baslikSatirlari = new SortedDictionary<int, string>();
        static readonly Dictionary<int, Members> departmanlar = new Dictionary<int, Members>();
        static Belge acikBelge;

        class Belge
        {
            public Members Baslik;
            public List<string> Satirlar = new List<string>();
            public List<string> Odemeler = new List<string>();
            public long Toplam, Odenen;
        }

        static string KasiyerSifre
        {
            get { return Environment.GetEnvironmentVariable("VERIFONE_KASIYER_SIFRE") ?? "1234"; }
        }

        bool bagli;
        string cihazBilgisi;
        string logDosyasi;

        public void SetDeviceInfo(string marka, string tip, string versiyon)
        {
            cihazBilgisi = marka + " " + tip + " " + versiyon;
        }

        /// <summary>
        /// Succeeds for any non-empty address with a port from 1 to 65535, or for any non-empty
        /// serial port name, even with nothing reachable behind it, whereas the vendor's library
        /// connects to the register and fails when it can't.
        /// </summary>
        public int COMM_Open(COMMTYPE tip, CommMedia ortam)
        {
            bool gecerli = tip == COMMTYPE.CONN_SOCKET
                ? !string.IsNullOrEmpty(ortam.strServerAddr) && ortam.iServerPort >= 1 && ortam.iServerPort <= 65535
                : !string.IsNullOrEmpty(ortam.strSerialPort);
            bagli = gecerli;
            return gecerli ? 0 : BAGLANTI_HATASI;
        }

        public int COMM_Close()
        {
            bagli = false;
            return 0;
        }

        public void SetLogStat(bool acik, string klasor)
        {
            logDosyasi = null;
            if (!acik) return;
            Directory.CreateDirectory(klasor);
            logDosyasi = Path.Combine(klasor, "ECR_" + DateTime.Today.ToString("yyyyMMdd") + ".log");
            File.AppendAllText(logDosyasi, "LOG " + cihazBilgisi + Environment.NewLine);
        }

        public static string GetErrorExplain(int kod)
        {
            string metin;
            return HataMetinleri.TryGetValue(kod, out metin) ? metin : "Bilinmeyen hata";
        }

        public int SendCmd2ECR(Tags tag, Members istek, ref Members cevap)
        {
            if (cevap == null) cevap = new Members();
            int hata = bagli ? Isle(tag, istek, cevap) : BAGLANTI_YOK;
            cevap.InternalErrNum = hata == 0 ? null : hata.ToString();
            if (logDosyasi != null)
                File.AppendAllText(logDosyasi, tag + Alanlar(istek) + " => " + (hata == 0 ? "OK" + Alanlar(cevap) : "HATA " + hata) + Environment.NewLine);
            return hata;
        }

        static string Alanlar(Members m)
        {
            StringBuilder sb = new StringBuilder();
            foreach (FieldInfo f in typeof(Members).GetFields())
                if (f.GetValue(m) != null) sb.Append(' ').Append(f.Name).Append('=').Append(f.GetValue(m));
            return sb.ToString();
        }

        static int Isle(Tags tag, Members istek, Members cevap)
        {
            int sayi;
            long tutar;
            switch (tag)
            {
                case Tags.ECR2MON_REQTAG_VAS_STATUS:
                    cevap.EcrMode = mod;
                    cevap.CashierId = kasiyer;
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_CASHOP:
                    if (kasiyer != null) return KASIYER_ACIK;
                    if (istek.CashierPwd != KasiyerSifre) return YANLIS_SIFRE;
                    kasiyer = istek.CashierId;
                    mod = "02";
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_MODE_SELECTION:
                    if (kasiyer == null) return KASIYER_YOK;
                    mod = istek.EcrMode;
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_MODIFY_HEADER:
                    if (mod != "03") return YANLIS_MOD;
                    if (!int.TryParse(istek.LineNum, out sayi)) return GECERSIZ_ALAN;
                    baslikSatirlari[sayi] = istek.HeaderText;
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_MODIFY_DEPARTMENT:
                    if (mod != "03") return YANLIS_MOD;
                    if (!int.TryParse(istek.DepartmentId, out sayi) || !long.TryParse(istek.Amount, out tutar)) return GECERSIZ_ALAN;
                    departmanlar[sayi] = new Members { DepartmentId = istek.DepartmentId, ItemName = istek.ItemName, VatGroup = istek.VatGroup, Amount = istek.Amount, DepLimitAmount = istek.DepLimitAmount, UnitCode = istek.UnitCode };
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_PRINT_HEADER:
                    if (kasiyer == null) return KASIYER_YOK;
                    if (mod != "02") return YANLIS_MOD;
                    acikBelge = new Belge { Baslik = istek };
                    return 0;
            }
            if (acikBelge == null) return BELGE_YOK;
            switch (tag)
            {
                case Tags.ECR2MON_REQTAG_VAS_SALE:
                    if (!long.TryParse(istek.Amount, out tutar)) return GECERSIZ_ALAN;
                    acikBelge.Toplam += tutar;
                    acikBelge.Satirlar.Add(istek.ItemName + "  DEP " + istek.DepartmentId + "  " + Tutar(tutar));
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_PAY:
                    string odeme;
                    if (istek.PaymentType == null || !OdemeTipleri.TryGetValue(istek.PaymentType, out odeme)) return GECERSIZ_ODEME;
                    if (!long.TryParse(istek.Amount, out tutar)) return GECERSIZ_ALAN;
                    acikBelge.Odenen += tutar;
                    acikBelge.Odemeler.Add(odeme + "  " + Tutar(tutar));
                    return 0;
                case Tags.ECR2MON_REQTAG_VAS_CLOSE:
                    if (acikBelge.Odenen < acikBelge.Toplam) return ODEME_EKSIK;
                    Yazdir(acikBelge, istek.FreeText);
                    acikBelge = null;
                    return 0;
            }
            return GECERSIZ_ALAN;
        }

        static string Tutar(long kurus)
        {
            return (kurus / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// FreeText is "01", a line type, the length as two hex digits, then the ISO-8859-9 bytes as hex.
        /// </summary>
        static string SerbestMetin(string freeText)
        {
            if (freeText == null || freeText.Length < 6) return null;
            int uzunluk = Convert.ToInt32(freeText.Substring(4, 2), 16);
            byte[] veri = new byte[uzunluk];
            for (int i = 0; i < uzunluk; i++) veri[i] = Convert.ToByte(freeText.Substring(6 + i * 2, 2), 16);
            return Utils.Turkce.GetString(veri);
        }

        static void Yazdir(Belge belge, string freeText)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("==== " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + " ====");
            foreach (string satir in baslikSatirlari.Values) sb.AppendLine(satir);
            sb.AppendLine("BELGE TIPI: " + belge.Baslik.DocumentType);
            if (!string.IsNullOrEmpty(belge.Baslik.Tckn)) sb.AppendLine("TCKN: " + belge.Baslik.Tckn);
            if (!string.IsNullOrEmpty(belge.Baslik.Vkn)) sb.AppendLine("VKN: " + belge.Baslik.Vkn);
            if (!string.IsNullOrEmpty(belge.Baslik.BillSerialNo)) sb.AppendLine("FATURA NO: " + belge.Baslik.BillSerialNo);
            foreach (string satir in belge.Satirlar) sb.AppendLine(satir);
            sb.AppendLine("TOPLAM  " + Tutar(belge.Toplam));
            foreach (string satir in belge.Odemeler) sb.AppendLine(satir);
            string metin = SerbestMetin(freeText);
            if (metin != null) sb.AppendLine(metin);
            File.AppendAllText(Environment.GetEnvironmentVariable("VERIFONE_JURNAL") ?? "Verifone_Jurnal.txt", sb.ToString());
        }
    }
}
