using System;
using System.Text.RegularExpressions;
using TelriVo;
using Xunit;
using static TelriVo.Tests.Yardimci;

namespace TelriVo.Tests
{
    /// <summary>
    /// The Verifone jobs, through IYazarKasa, against the PCPOSOKC stand-in.
    /// </summary>
    public class VerifoneTests
    {
        readonly IYazarKasa kasa = new YazarKasa();

        public VerifoneTests()
        {
            Assert.Equal(1, kasa.CihazEslestir(new Cihaz { Marka = Marka.Verifone, IpAdresi = "127.0.0.1", Port = 5000 }, 0));
        }

        static Fis Satis(params OdemeSatir[] odemeler)
        {
            // The same two lines as the Ingenico tests, a 7000 total.
            return Fis(Marka.Verifone, new[] { Satir(1, "EKMEK", 2, 1250), Satir(2, "SABUN", 1, 4500) }, odemeler);
        }

        [Fact]
        public void CihazEslestir_SeriPortBirPortAralikDisiSifir()
        {
            // A serial port alone is enough to pair. Port 70000 is above 65535 and is refused with
            // 0.
            Assert.Equal(1, kasa.CihazEslestir(new Cihaz { Marka = Marka.Verifone, SerialPort = "/dev/ttyS0" }, 0));
            Assert.Equal(0, kasa.CihazEslestir(new Cihaz { Marka = Marka.Verifone, IpAdresi = "127.0.0.1", Port = 70000 }, 0));
        }

        [Fact]
        public void FisBaslikKaydet_Satirlar42KaraktereKesilir()
        {
            // 47 characters, which the header cuts to 42: forty A plus "BC".
            string uzun = new string('A', 40) + "BCDEFGH";
            Assert.Equal(1, kasa.FisBaslikKaydet(Marka.Verifone, new FisBaslik { FirmaAdi1 = uzun, Adres1 = "VERIFONE CAD." }));
            string jurnal = Eklenen(VerifoneJurnal, () => kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000))));
            Assert.Contains("\n" + new string('A', 40) + "BC\nVERIFONE CAD.\n", jurnal);
        }

        [Fact]
        public void FisGelirGrubuKaydet_Tutarlar12Hane()
        {
            int sonuc = 0;
            // Amounts are zero-padded to 12 digits, so 1250 becomes 000000001250. The first group
            // goes to DepartmentId 0, KDVId is sent as VatGroup, and UnitCode is ADET.
            string log = Eklenen(VerifoneLog, () => sonuc = kasa.FisGelirGrubuKaydet(Marka.Verifone, GelirGruplari("0000",
                new FisGelirGrubu { GelirGrupAdi = "GIDA", KDVId = 1, Fiyat = 1250, FisLimiti = 100000 })));
            Assert.Equal(1, sonuc);
            Assert.Contains("VAS_MODIFY_DEPARTMENT DepartmentId=0 VatGroup=1 ItemName=GIDA Amount=000000001250 DepLimitAmount=000000100000 UnitCode=ADET => OK", log);
        }

        [Fact]
        public void FisGonder_FisBasilir()
        {
            string sonuc = "";
            string jurnal = Eklenen(VerifoneJurnal, () => sonuc = kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 2000), Odeme(OdemeTip.KrediKarti, 5000))));
            // Verifone answers the literal "Verifone" rather than a receipt number.
            Assert.Equal("Verifone", sonuc);
            // A sale is document type 00, and each line shows its GelirGrupId as DEP.
            Assert.Contains("BELGE TIPI: 00\nEKMEK  DEP 1  25.00\nSABUN  DEP 2  45.00\nTOPLAM  70.00\nNAKIT  20.00\nKREDI KARTI  50.00\nÖrnek Yazılım\n", jurnal);
        }

        [Fact]
        public void FisGonder_FaturaBilgileriyle()
        {
            Fis fis = Satis(Odeme(OdemeTip.Nakit, 7000));
            fis.FaturaMi = 1;
            fis.FaturaBilgileri = new FaturaBilgileri { FatNo = "A000123", TCKNo = "12345678901", VKNo = "1234567890" };
            string jurnal = Eklenen(VerifoneJurnal, () => Assert.Equal("Verifone", kasa.FisGonder(fis)));
            // An invoice is document type 02 and prints TCKN, VKN, then FATURA NO.
            Assert.Contains("BELGE TIPI: 02\nTCKN: 12345678901\nVKN: 1234567890\nFATURA NO: A000123\n", jurnal);
        }

        [Fact]
        public void FisGonder_EslestirmedenBos()
        {
            // An unpaired instance answers "".
            Assert.Equal("", new YazarKasa().FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000))));
        }

        [Fact]
        public void Kural_OdemeTipiKodlari()
        {
            string log = Eklenen(VerifoneLog, () => kasa.FisGonder(Satis(Odeme(OdemeTip.Ticket, 7000))));
            // A Ticket payment is sent as code 06.
            Assert.Contains("PaymentType=06 => OK", log);

            // Avans has no code: the register refuses the empty type, and the receipt does not close.
            string jurnal = null;
            log = Eklenen(VerifoneLog, () => jurnal = Eklenen(VerifoneJurnal, () => kasa.FisGonder(Satis(Odeme(OdemeTip.Avans, 7000)))));
            Assert.Contains("PaymentType= => HATA 6", log);
            Assert.Contains("VAS_CLOSE", log);
            Assert.Equal("", jurnal);
        }

        [Fact]
        public void Kural_KasiyerGirisliykenModSecilir()
        {
            // A first receipt makes sure the cashier is logged in, whatever order the tests run
            // in.
            kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000)));
            string log = Eklenen(VerifoneLog, () => kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000))));
            // An already logged-in cashier gets HATA 4 on login, and the code goes on to select
            // mode 02 and print the header.
            Assert.Contains("VAS_CASHOP CashierId=00 CashierPwd=1234 => HATA 4\nECR2MON_REQTAG_VAS_MODE_SELECTION EcrMode=02 => OK\nECR2MON_REQTAG_VAS_PRINT_HEADER", log);
            Assert.Contains("VAS_CLOSE FreeText=", log);
        }

        [Fact]
        public void Kural_KasiyerGirisiYokkenBirKezGirisDenenir()
        {
            // The cashier has logged out: the mode change logs in and asks again for the same mode.
            KasiyerCikisYap();
            // VerifoneModDegistir is not on IYazarKasa, hence the cast.
            string log = Eklenen(VerifoneLog, () => ((YazarKasa)kasa).VerifoneModDegistir("03"));
            Assert.Contains("EcrMode=03 => HATA 9\nECR2MON_REQTAG_VAS_CASHOP CashierId=00 CashierPwd=1234 => OK\nECR2MON_REQTAG_VAS_MODE_SELECTION EcrMode=03 => OK\n", log);

            // The register refuses the login: each step tries it once, and the receipt ends.
            KasiyerCikisYap();
            // With this variable set, the login sent with password 1234 is answered HATA 10. The
            // finally clears it so later tests see the default.
            Environment.SetEnvironmentVariable("VERIFONE_KASIYER_SIFRE", "9999");
            try
            {
                log = Eklenen(VerifoneLog, () => Assert.Equal("Verifone", kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000)))));
            }
            finally
            {
                Environment.SetEnvironmentVariable("VERIFONE_KASIYER_SIFRE", null);
            }
            // Three refused logins, one per step that tries it. The header is then refused with
            // HATA 9, yet FisGonder still answers "Verifone".
            Assert.Equal(3, Regex.Matches(log, "VAS_CASHOP CashierId=00 CashierPwd=1234 => HATA 10").Count);
            Assert.Contains("VAS_PRINT_HEADER DocumentType=00 AddCopyCnt=0 TextAlignment=00 => HATA 9", log);
        }
    }
}
