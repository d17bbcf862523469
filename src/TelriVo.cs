/*
 * Declares the data shapes for driving cash-register devices of several brands, with no behaviour
 * of its own. The TelriVo namespace holds device, receipt, invoice, header, revenue-group and
 * payment types, plus the IYazarKasa contract an implementing class fulfils. Each IYazarKasa
 * method receives a Marka, either directly or inside Cihaz or Fis. The GmpSampleSim namespace
 * holds protocol constants and small records. Structs are copied on every pass, but their string
 * and array fields still refer to the same objects.
 */
using System;
using System.Runtime.InteropServices;

namespace TelriVo
{
    /// <summary>
    /// Left unset, the strings are null, Port is 0 and Marka is Vera (the zero member), so a
    /// default Cihaz still carries a brand.
    /// </summary>
    [ComVisible(true)]
    public struct Cihaz
    {
        public string SeriNo;
        public string IpAdresi;
        public int Port;
        public Marka Marka;
        public string Model;
        public string SerialPort;
    }
    /// <summary>
    /// Tutar is an unsigned 64-bit integer, so it cannot be negative and has no fractional part.
    /// Tarih defaults to DateTime.MinValue when not assigned.
    /// </summary>
    [ComVisible(true)]
    public struct FaturaBilgileri
    {
        public FaturaTipi FTip;
        public string FatNo;
        public string TCKNo;
        public string VKNo;
        public DateTime Tarih;
        public ulong Tutar;
        public ushort Doviz;
        public uint Irsaliye;        
    }

    /// <summary>
    /// No explicit values, so KagitFatura is 0 and is what a default FaturaBilgileri holds;
    /// inserting a member shifts the numbers of every member after it.
    /// </summary>
    public enum FaturaTipi
    {
        KagitFatura,
        EFatura,
        EArsiv
    }

    /// <summary>
    /// Line and payment data appear twice: as the strings FisSatirlari and OdemeSatirlari, and as a
    /// single FisSatir and OdemeSatir. The array structs of the same names are not fields here.
    /// FaturaMi and YemekCekiMi are ints, not bools.
    /// </summary>
    [ComVisible(true)]
    public struct Fis
    {
        public Marka CihazMarka;
        public string CihazModel;

        public DateTime Tarih;
        public DateTime Saat;
        public int FisID;
        public int FaturaMi;
        public int YemekCekiMi;
        public FaturaBilgileri FaturaBilgileri;

        public string FisSatirlari;
        public string OdemeSatirlari;

        public FisSatir FisSatir;
        public OdemeSatir OdemeSatir;
    }
    /// <summary>
    /// Without ComVisible, COM visibility of this struct follows the assembly-level setting,
    /// although FisBaslikKaydet on the ComVisible interface takes it by value.
    /// </summary>
    public struct FisBaslik
    {
        public string YoneticiSifre;
        public string FirmaAdi1;
        public string FirmaAdi2;

        public string Adres1;
        public string Adres2;
        public string Adres3;

        public string VD;
        public string VDNO;
        public string MersisNo;
        public string TicSicilNo;
        public string WebAdres;
    }
    public struct FisGelirGrubu
    {
        public string GelirGrupAdi;
        public int KDVId;
        public ulong FisLimiti;
        public ulong Fiyat;
        public int KDVOran;
    }
    public struct FisGelirGruplari
    {
        public string YoneticiSifresi;
        /// <summary>
        /// Defaults to null; copying FisGelirGruplari copies only the reference, so both copies
        /// edit the same array.
        /// </summary>
        public FisGelirGrubu[] GelirGruplar;
    }
    [ComVisible(true)]
    public struct FisSatir
    {
        public int Sira;
        public int GelirGrupId;
        public string UrunAdi;
        public int Adet;
        public int Fiyat;
    }
    public struct FisSatirlari
    {
        public FisSatir[] Satirlar;
    }
    [ComVisible(true)]
    public interface IYazarKasa
    {
        int CihazEslestir(Cihaz objCihaz, int pingInterval);
        string FisGonder(Fis FisYapisi);
        int OdemeGonder(Marka CihazMarka,OdemeTip OdemeTipi,int Tutar);
        int FisiKapat(Marka CihazMarka);
        int FisBaslikKaydet(Marka CihazMarka, FisBaslik FBaslik);
        /// <summary>
        /// Takes revenue groups as one string rather than FisGelirGruplari, and FisGelirGrubuGetir
        /// likewise returns a string.
        /// </summary>
        int FisGelirGrubuKaydet(Marka CihazMarka, string GelirGruplar);
        string FisGelirGrubuGetir(Marka CihazMarka);        
    }

    /// <summary>
    /// Values are implicit (Vera 0 through Arcelik 5) and COM clients see the numbers, so
    /// reordering members changes which brand a stored or passed number means.
    /// </summary>
    [ComVisible(true)]
    public enum Marka
    {
        Vera,
        Ingenico,
        Hugin,
        Olivetti,
        Verifone,
        Arcelik
    }
    /// <summary>
    /// Tutar is an int here, while FaturaBilgileri.Tutar is a ulong; amounts above 2,147,483,647
    /// fit only the latter.
    /// </summary>
    [ComVisible(true)]
    public struct OdemeSatir
    {
        public OdemeTip OdemeTipi;
        public int Tutar;
    }
    public struct OdemeSatirlari
    {
        public OdemeSatir[] Satirlar;
    }
    /// <summary>
    /// Nakit is 0, so it is the payment type of any OdemeSatir left unset.
    /// </summary>
    public enum OdemeTip
    {
        Nakit,
        KrediKarti,
        Ticket,
        Avans,
        BankaOdeme
    }
}
namespace GmpSampleSim
{
    /// <summary>
    /// Members start at 1, so default(DiscountSubtypes) is 0, which is not a named member; the same
    /// holds for EConditionIds, EItemPromotionType, ETypeOfMatrahsiz and FunctionFlags.
    /// </summary>
    public enum DiscountSubtypes
    {

        DICOUNT_SUBTYPE_BANKING_INDIRIM = 1,

        DICOUNT_SUBTYPE_RECEIPT_INDIRIM = 2,

        DICOUNT_SUBTYPE_BANKING_INDIRIM_MATRAHSIZ = 3,

        DICOUNT_SUBTYPE_VAS_INDIRIM = 4,
    }
    public enum EConditionIds
    {
        GMP3_CONTITION_ID_PAYMENT_TOTAL_AMOUNT = 1,
        GMP3_CONTITION_ID_IS_TICKET_PAYMENT_COMPLETED = 2,
    }
    public enum EConditionTest
    {
        EIsEqual,
        EIsBigger,
        EIsEqualOrBigger,
        EIsSmaller,
        EIsEqualOrSmaller,
    }
    /// <summary>
    /// Nonzero values match ISO 4217 numeric currency codes; CURRENCY_NONE is the default.
    /// </summary>
    public enum ECurrency
    {
        CURRENCY_NONE = 0,
        CURRENCY_TL = 949,
        CURRENCY_DOLAR = 840,
        CURRENCY_EU = 978,
        CURRENCY_GPR = 826,
    }
    /// <summary>
    /// Values run consecutively from 0xEF10 (61200) to 0xEF16 (61206).
    /// </summary>
    public enum EInfo
    {

        TLV_FUNC_INFO_DEVICE = 0xEF10,

        TLV_FUNC_INFO_FISCAL = 0xEF11,

        TLV_FUNC_INFO_FRAM = 0xEF12,

        TLV_FUNC_INFO_DB = 0xEF13,

        TLV_FUNC_INFO_DAILY = 0xEF14,

        TLV_FUNC_INFO_EVENT = 0xEF15,

        TLV_FUNC_INFO_EKU = 0xEF16,
    }
    public enum EInvoiceFlags
    {
        INVOICE_FLAG_IRSALIYE = 0x01
    }
    /// <summary>
    /// The first two members share 0x1000, so once stored they cannot be told apart, and ToString
    /// may return either name.
    /// </summary>
    public enum EItemOptions
    {
        ITEM_OPTION_TAX_EXCEPTION_TAXLESS = 0x1000,
        ITEM_TAX_EXCEPTION_VAT_INCLUDED_TO_PRICE = 0x1000,
        ITEM_TAX_EXCEPTION_VAT_NOT_INCLUDED_TO_PRICE = 0x8000,
    }
    public enum EItemPromotionType
    {
        ITEM_PROMOTION_DISCOUNT = 1,
        ITEM_PROMOTION_INCREASE = 2,
    }
    /// <summary>
    /// Numbers come in blocks with gaps (1–4, 11–14, 31–37, 51–62, 71–83, 91–100). They are fixed
    /// codes, not positions, so new members need explicit values.
    /// </summary>
    public enum EItemUnitTypes
    {
        ITEM_NONE = 0,
        ITEM_NUMBER = 1,
        ITEM_KILOGRAM = 2,
        ITEM_GRAM = 3,
        ITEM_LITRE = 4,
        ITEM_DUZINE = 11,
        ITEM_DEMET = 12,
        ITEM_KASA = 13,
        ITEM_BAG = 14,
        ITEM_MILIGRAM = 31,
        ITEM_TON = 32,
        ITEM_ONS = 33,
        ITEM_DESIGRAM = 34,
        ITEM_SANTIGRAM = 35,
        ITEM_POUND = 36,
        ITEM_KENTAL = 37,
        ITEM_METRE = 51,
        ITEM_SANTIMETRE = 52,
        ITEM_MILIMETRE = 53,
        ITEM_DEKAMETRE = 54,
        ITEM_HEKTAMETRE = 55,
        ITEM_KILOMETRE = 56,
        ITEM_DESIMETRE = 57,
        ITEM_MIKRON = 58,
        ITEM_INC = 59,
        ITEM_FOOT = 60,
        ITEM_YARD = 61,
        ITEM_MIL = 62,
        ITEM_METREKUP = 71,
        ITEM_DESIMETREKUP = 72,
        ITEM_SANTIMETREKUP = 73,
        ITEM_MILIMETREKUP = 74,
        ITEM_DEKALITRE = 75,
        ITEM_HEKTOLITRE = 76,
        ITEM_KILOLITRE = 77,
        ITEM_DESILITRE = 78,
        ITEM_SANTILITRE = 79,
        ITEM_MILILITRE = 80,
        ITEM_INCKUP = 81,
        ITEM_GALLON = 82,
        ITEM_BUSHEL = 83,
        ITEM_METREKARE = 91,
        ITEM_DEKAMETREKARE = 92,
        ITEM_AR = 93,
        ITEM_KILOMETREKARE = 94,
        ITEM_DESIMETREKARE = 95,
        ITEM_SANTIMETREKARE = 96,
        ITEM_MILIMETREKARE = 97,
        ITEM_DONUM = 98,
        ITEM_HEKTAR = 99,
        ITEM_INCKARE = 100,
    }
    public struct EKU_INI_CLS_t
    {
        /// <summary>
        /// A 32-bit unsigned integer named DateTime, not a System.DateTime.
        /// </summary>
        public uint DateTime;
        public ushort ZNo;
        public ushort FNo;
    }
    public enum EKU_STATUS_t
    {

        EKU_STATUS_VIRGIN = 0,

        EKU_STATUS_ACTIVE = 1,

        EKU_STATUS_CLOSED = 2,

        EKU_STATUS_UNDEFINED = 3,
    }
    public enum ETransactionFiscalType
    {
        TRANSACTION_FISCAL_TYPE_SALE = 0,
        TRANSACTION_FISCAL_TYPE_REFUND = 1,
        TRANSACTION_FISCAL_TYPE_VOID = 2,
        TRANSACTION_FISCAL_TYPE_NON_FISCAL_SALE = 3,
        TRANSACTION_FISCAL_TYPE_INFO = 4,
    }
    /// <summary>
    /// Each value is a single bit, so flags combine with | and are tested with &amp;. For example,
    /// FLG_XTRANS_GMP3 | FLG_XTRANS_INVOICE_PARAMETERS_SET is 0x8002, and (0x8002 &amp; 0x8000) !=
    /// 0 detects the invoice flag.
    /// </summary>
    public enum ETransactionFlags
    {
        FLG_XTRANS_GMP3 = 0x0002,
        FLG_XTRANS_FROM_FILE = 0x000004,
        FLG_XTRANS_TAXFREE_PARAMETERS_SET = 0x000100,
        FLG_XTRANS_TICKETTING_EXISTS = 0x000200,
        FLG_XTRANS_FULL_RCPT_CANCEL = 0x001000,
        FLG_XTRANS_NONEY_COLLECTION_EXISTS = 0x002000,
        FLG_XTRANS_TAXLESS_ITEM_EXISTS = 0x004000,
        FLG_XTRANS_INVOICE_PARAMETERS_SET = 0x008000,
        FLG_XTRANS_TICKET_HEADER_PRINTED = 0x020000,
        FLG_XTRANS_TICKET_TOTALS_AND_PAYMENTS_PRINTED = 0x040000,
        FLG_XTRANS_TICKET_FOOTER_BEFORE_MF_PRINTED = 0x80000,
        FLG_XTRANS_TICKET_FOOTER_MF_PRINTED = 0x100000,
        FLG_XTRANS_ONLINE_INVOICE_PARAMETERS_SET = 0x200000,

    }
    public enum ETypeOfMatrahsiz
    {
        MATRAHSIZ_TYPE_ILAC = 1,
        MATRAHSIZ_TYPE_MUAYANE = 2,
        MATRAHSIZ_TYPE_MUAYANE_RECETE = 3,
        MATRAHSIZ_TYPE_INVOICE_COLLECTION = 4,
    }
    /// <summary>
    /// C# structs default to sequential layout, so reordering these four bytes changes their order
    /// in memory wherever the struct is marshalled; the same applies to the other records below.
    /// </summary>
    public struct FISCAL_INTEGRITY_t
    {
        public byte Fiscal;
        public byte Event;
        public byte Daily;
        public byte RFU;
    }
    /// <summary>
    /// Has no access modifier, so it is internal. Members are consecutive integers 1 to 36, not
    /// single bits, so OR-ing them is ambiguous: 1 | 2 gives 3, which is
    /// GMP_EXT_DEVICE_FUNC_BIT_X_RAPOR.
    /// </summary>
    enum FunctionFlags
    {

        GMP_EXT_DEVICE_FUNC_BIT_PARAM_YUKLE = 1,

        GMP_EXT_DEVICE_FUNC_BIT_Z_RAPOR = 2,

        GMP_EXT_DEVICE_FUNC_BIT_X_RAPOR = 3,

        GMP_EXT_DEVICE_FUNC_BIT_MALI_RAPOR = 4,

        GMP_EXT_DEVICE_FUNC_BIT_EKU_RAPOR = 5,

        GMP_EXT_DEVICE_FUNC_BIT_MALI_KUMULATIF = 6,

        GMP_EXT_DEVICE_FUNC_BIT_Z_RAPOR_GONDER = 7,

        GMP_EXT_DEVICE_FUNC_BIT_KASIYER_SEC = 8,

        GMP_EXT_DEVICE_FUNC_BIT_KASIYER_LOGOUT = 9,

        GMP_EXT_DEVICE_FUNC_BIT_AVANS = 10,

        GMP_EXT_DEVICE_FUNC_BIT_ODEME = 11,

        GMP_EXT_DEVICE_FUNC_BIT_CEKMECE_ACMA = 12,

        GMP_EXT_DEVICE_FUNC_READ_CARD = 13,

        GMP_EXT_DEVICE_FUNC_GET_CARD_PUAN = 14,

        GMP_EXT_DEVICE_FUNC_BIT_BANKA_GUN_SONU = 15,

        GMP_EXT_DEVICE_FUNC_BIT_BANKA_PARAM_YUKLE = 16,

        GMP_EXT_DEVICE_FUNC_BANKA_IADE = 17,

        GMP_EXT_DEVICE_FUNC_GET_UNIQUE_ID_LIST = 18,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_SON_FIS_KOPYA = 19,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_SON_KOPYA = 20,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_IKI_Z_ARASI = 21,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_IKI_TARIH_ARASI = 22,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_FISTEN_FISE = 23,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_Z_KOPYA = 24,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_DETAIL = 25,

        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_SUMMARY = 26,

        GMP_EXT_DEVICE_FUNC_CHANGE_RECEIPT_HEADER = 27,

        GMP_EXT_DEVICE_FUNC_BANKA_IPTAL = 28,

        GMP_EXT_DEVICE_FUNC_KASIYER_TANIMLA = 29,

        GMP_EXT_DEVICE_FUNC_TRANS_INQUERY = 30,

        GMP_EXT_DEVICE_FUNC_TRANS_STATUS = 31,

        GMP_EXT_DEVICE_FUNC_CREATE_UNIQUE_ID = 32,

        GMP_EXT_DEVICE_FUNC_LOAD_BACKGROUND_TO_FRONT = 33,

        GMP_EXT_DEVICE_FUNC_LOYALTY_IDENTIFICATION = 34,

        GMP_EXT_DEVICE_FUNC_GET_INVOICE_INFO = 35,

        GMP_EXT_DEVICE_FUNC_PAYMENT_VAS_IPTAL = 36,
    }
    public struct MEMORY_INFO_t
    {
        /// <summary>
        /// Null until assigned; Size is separate from ID.Length and is capped at 65535 by its
        /// ushort type.
        /// </summary>
        public byte[] ID;
        public ushort Size;
    }
    /// <summary>
    /// Pairs a condition id with a comparison and a 64-bit test value, plus two ushort fields named
    /// for the branch taken when the test holds or fails.
    /// </summary>
    public struct ST_CONDITIONAL_IF
    {
        public EConditionIds id;
        public EConditionTest eTestFormule;
        public ulong ui64TestValue;
        public ushort IfTrue_GOTO;
        public ushort IfFalse_GOTO;
    }
    /// <summary>
    /// Field order is day, month, year, the reverse of ST_DATE_TIME, which starts with year.
    /// </summary>
    public struct ST_DATE
    {
        public byte day;
        public byte month;
        public ushort year;
    }
    public struct ST_DATE_TIME
    {
        public ushort year;
        public byte month;
        public byte day;
        public byte hour;
        public byte minute;
        public byte second;
    }
    public struct ST_FILE
    {
        public string fileName;
        /// <summary>
        /// An int, so sizes above 2,147,483,647 cannot be represented.
        /// </summary>
        public int fileSize;
    }
}
