using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GmpSampleSim;
using Newtonsoft.Json;
using TelriVo;
using Xunit;
using static TelriVo.Tests.Yardimci;

namespace TelriVo.Tests
{
    /// <summary>
    /// The Ingenico jobs, through IYazarKasa, against the GmpSampleSim stand-in.
    /// </summary>
    public class IngenicoTests
    {
        readonly IYazarKasa kasa = new YazarKasa();

        public IngenicoTests()
        {
            // Pairing must succeed before any other job. Admin password "0000" is accepted, GIDA
            // takes department slot 0 and TEMIZLIK slot 1; the later tests rely on these slots.
            Assert.Equal(1, kasa.CihazEslestir(new Cihaz { Marka = Marka.Ingenico }, 0));
            Assert.Equal(1, kasa.FisGelirGrubuKaydet(Marka.Ingenico, GelirGruplari("0000",
                new FisGelirGrubu { GelirGrupAdi = "GIDA", KDVOran = 1, Fiyat = 500, FisLimiti = 100000 },
                new FisGelirGrubu { GelirGrupAdi = "TEMIZLIK", KDVOran = 20 })));
        }

        /// <summary>
        /// Builds a receipt of 2 x 12.50 EKMEK (25.00) and 1 x 45.00 SABUN (45.00). Amounts are in
        /// hundredths, so the total is 7000 and paying it in full takes 7000.
        /// </summary>
        static Fis Satis(params OdemeSatir[] odemeler)
        {
            return Fis(Marka.Ingenico, new[] { Satir(1, "EKMEK", 2, 1250), Satir(2, "SABUN", 1, 4500) }, odemeler);
        }

        [Fact]
        public void CihazEslestir_VeraBirBilinmeyenMarkaSifir()
        {
            // Vera pairs with result 1 and Hugin gets 0; GetGlobalXml is then expected to answer
            // 0.
            Assert.Equal(1, kasa.CihazEslestir(new Cihaz { Marka = Marka.Vera }, 0));
            Assert.Equal(0, kasa.CihazEslestir(new Cihaz { Marka = Marka.Hugin }, 0));
            Assert.Equal(0, ((YazarKasa)kasa).GetGlobalXml());
        }

        [Fact]
        public void CihazEslestir_PingAraligiZamanlayiciyiBaslatir()
        {
            YazarKasa yk = new YazarKasa();
            Assert.Equal(1, yk.CihazEslestir(new Cihaz { Marka = Marka.Ingenico }, 50));
            // pingTimer is private, so it is read by reflection. If the field is renamed, GetField
            // returns null and this line throws.
            Timer ping = (Timer)typeof(YazarKasa).GetField("pingTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(yk);
            Assert.True(ping.Enabled);
            Assert.Equal(50, ping.Interval);
            // Stops the timer so it does not keep firing after the test.
            ping.Enabled = false;
        }

        [Fact]
        public void FisBaslikKaydet_BaslikFiseBasilirYanlisSifreSifir()
        {
            Assert.Equal(1, kasa.FisBaslikKaydet(Marka.Ingenico, new FisBaslik { YoneticiSifre = "0000", FirmaAdi1 = "INGENICO MAGAZA", Adres1 = "ATATURK CAD." }));
            // A non-empty receipt number shows the sale completed. The stored header is printed
            // first, each line ending in a newline.
            string jurnal = Eklenen(IngenicoJurnal, () => Assert.NotEqual("", kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000)))));
            Assert.Contains("INGENICO MAGAZA\nATATURK CAD.\n", jurnal);

            // Password "9999" is refused with 0. The call is wrapped because the failure path may
            // open a form that would block it.
            Assert.Equal(0, KutulariKapat(() => kasa.FisBaslikKaydet(Marka.Ingenico, new FisBaslik { YoneticiSifre = "9999", FirmaAdi1 = "YANLIS" })));
        }

        [Fact]
        public void FisGelirGrubuKaydet_GelirGrubuGetirIleGeriOkunur()
        {
            // Answers a JSON array of 12 department slots. The stored price 500 and limit 100000
            // read back unchanged as ulong.
            ST_DEPARTMENT[] depler = JsonConvert.DeserializeObject<ST_DEPARTMENT[]>(KutulariKapat(() => kasa.FisGelirGrubuGetir(Marka.Ingenico)));
            Assert.Equal(12, depler.Length);
            Assert.Equal("GIDA", depler[0].szDeptName);
            Assert.Equal(500UL, depler[0].u64Price);
            Assert.Equal(100000UL, depler[0].u64Limit);
            Assert.Equal("TEMIZLIK", depler[1].szDeptName);

            Assert.Equal(0, KutulariKapat(() => kasa.FisGelirGrubuKaydet(Marka.Ingenico, GelirGruplari("9999", new FisGelirGrubu { GelirGrupAdi = "YANLIS" }))));
            // For Verifone this getter answers the literal "Marka Boş" instead of JSON.
            Assert.Equal("Marka Boş", kasa.FisGelirGrubuGetir(Marka.Verifone));
        }

        [Fact]
        public void FisGonder_SatisFisNumarasiniVerirVeJurnaldeDurur()
        {
            string no = "";
            // The split payment 2000 + 5000 covers 7000. The journal prints ulong.Parse(no), so
            // leading zeros of the 16-digit number are dropped: "0000000000000012" appears as "FIS
            // NO: 12".
            string jurnal = Eklenen(IngenicoJurnal, () => no = kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 2000), Odeme(OdemeTip.KrediKarti, 5000))));
            Assert.Matches("^[0-9]{16}$", no);
            Assert.Contains("SATIS FISI\nEKMEK  2 x 12.50  GIDA  25.00\nSABUN  1 x 45.00  TEMIZLIK  45.00\nTOPLAM  70.00\nNAKIT  20.00\nKREDI KARTI  50.00\nFIS NO: " + ulong.Parse(no) + "\n", jurnal);

            // Receipt numbers grow from one receipt to the next.
            Assert.True(ulong.Parse(kasa.FisGonder(Satis(Odeme(OdemeTip.BankaOdeme, 7000)))) > ulong.Parse(no));
        }

        [Fact]
        public void FisGonder_YemekCeki()
        {
            Fis fis = Satis(Odeme(OdemeTip.Ticket, 7000));
            // YemekCekiMi = 1 changes the title to YEMEK CEKI FISI, and the Ticket payment prints
            // as YEMEK CEKI.
            fis.YemekCekiMi = 1;
            string no = "";
            string jurnal = Eklenen(IngenicoJurnal, () => no = kasa.FisGonder(fis));
            Assert.Matches("^[0-9]{16}$", no);
            Assert.Contains("YEMEK CEKI FISI\n", jurnal);
            Assert.Contains("TOPLAM  70.00\nYEMEK CEKI  70.00\n", jurnal);
        }

        [Fact]
        public void FisGonder_FaturaFaturaBilgileriyleBasilir()
        {
            Fis fis = Satis(Odeme(OdemeTip.Avans, 7000));
            fis.FaturaMi = 1;
            fis.FaturaBilgileri = new FaturaBilgileri { FatNo = "A000123", TCKNo = "12345678901", Tarih = new DateTime(2026, 12, 14) };
            string sonuc = "";
            string jurnal = Eklenen(IngenicoJurnal, () => sonuc = kasa.FisGonder(fis));
            // An invoice answers "Fatura" rather than a receipt number. The date is printed as
            // dd.MM.yyyy, so 2026-12-14 becomes 14.12.2026.
            Assert.Equal("Fatura", sonuc);
            Assert.Contains("FATURA\nFATURA NO: A000123\nTCKN: 12345678901\nFATURA TARIHI: 14.12.2026\n", jurnal);
            Assert.Contains("TOPLAM  70.00\nAVANS  70.00\n", jurnal);
        }

        [Fact]
        public void FisGonder_EksikOdemeBosVeFisAcikKalmaz()
        {
            string sonuc = null;
            // Only 1000 of 7000 is paid. The result is "", nothing reaches the journal, and
            // ACTIVE_TRX_HANDLE returns to 0, so no transaction is left open.
            string jurnal = Eklenen(IngenicoJurnal, () => sonuc = KutulariKapat(() => kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 1000)))));
            Assert.Equal("", sonuc);
            Assert.Equal("", jurnal);
            Assert.Equal(0UL, ((YazarKasa)kasa).ACTIVE_TRX_HANDLE);
        }

        [Fact]
        public void OdemeGonderVeFisiKapat_AcikFisYokkenSifir()
        {
            // With no receipt open, both payment and close answer 0. Verifone answers 0 for both
            // as well.
            Assert.Equal(0, KutulariKapat(() => kasa.OdemeGonder(Marka.Ingenico, OdemeTip.Nakit, 100)));
            Assert.Equal(0, kasa.FisiKapat(Marka.Ingenico));
            Assert.Equal(0, kasa.OdemeGonder(Marka.Verifone, OdemeTip.Nakit, 100));
            Assert.Equal(0, kasa.FisiKapat(Marka.Verifone));
        }

        [Fact]
        public void Kural_GelirGrupIdDepartmanSirasina()
        {
            // GelirGrupId counts from 1, so 2 lands in slot 1 (TEMIZLIK).
            string jurnal = Eklenen(IngenicoJurnal, () => kasa.FisGonder(Fis(Marka.Ingenico, new[] { Satir(2, "SABUN", 1, 100) }, Odeme(OdemeTip.Nakit, 100))));
            Assert.Contains("SABUN  1 x 1.00  TEMIZLIK  1.00\n", jurnal);

            // GelirGrupId 0 becomes slot 255, which the register refuses.
            Assert.Equal("", KutulariKapat(() => kasa.FisGonder(Fis(Marka.Ingenico, new[] { Satir(0, "SABUN", 1, 100) }, Odeme(OdemeTip.Nakit, 100)))));
        }

        [Fact]
        public void Kural_KDVOranVergiSirasina()
        {
            // KDVOran maps to a tax index: 0→0, 1→1, 10→2, 20→3, and 18, which has no index, falls
            // to 0.
            Assert.Equal(1, kasa.FisGelirGrubuKaydet(Marka.Ingenico, GelirGruplari("0000",
                new FisGelirGrubu { KDVOran = 0 }, new FisGelirGrubu { KDVOran = 1 }, new FisGelirGrubu { KDVOran = 10 },
                new FisGelirGrubu { KDVOran = 20 }, new FisGelirGrubu { KDVOran = 18 })));
            ST_DEPARTMENT[] depler = JsonConvert.DeserializeObject<ST_DEPARTMENT[]>(KutulariKapat(() => kasa.FisGelirGrubuGetir(Marka.Ingenico)));
            Assert.Equal(new byte[] { 0, 1, 2, 3, 0 }, depler.Take(5).Select(d => d.u8TaxIndex));
        }

        [Fact]
        public void Kural_FaturaTarihiVeVKN()
        {
            Fis fis = Satis(Odeme(OdemeTip.Nakit, 7000));
            fis.FaturaMi = 1;
            // A VKNo prints a VKN line where a TCKNo would print TCKN. Day and month are
            // zero-padded: 2027-03-05 becomes 05.03.2027.
            fis.FaturaBilgileri = new FaturaBilgileri { FatNo = "B7", VKNo = "1234567890", Tarih = new DateTime(2027, 3, 5) };
            string jurnal = Eklenen(IngenicoJurnal, () => Assert.Equal("Fatura", kasa.FisGonder(fis)));
            Assert.Contains("FATURA NO: B7\nVKN: 1234567890\nFATURA TARIHI: 05.03.2027\n", jurnal);
        }

        [Fact]
        public void Kural_YaridaKalanFisLoglanipKapatilir()
        {
            Fis yarim = Satis(Odeme(OdemeTip.Nakit, 7000));
            // "{}" holds no Satirlar, so building the receipt meets a null reference. The
            // exception message goes to the daily Log and FisGonder answers "".
            yarim.FisSatirlari = "{}";
            string log = Eklenen(Log, () => Assert.Equal("", kasa.FisGonder(yarim)));
            Assert.Contains("Object reference not set to an instance of an object", log);
            Assert.Equal(0UL, ((YazarKasa)kasa).ACTIVE_TRX_HANDLE);

            // The register's transaction was closed too: the next receipt meets no 0x0820.
            string no = "";
            string jurnal = null;
            // The nested Eklenen calls capture the log and the journal growth of the same call.
            log = Eklenen(Log, () => jurnal = Eklenen(IngenicoJurnal, () => no = kasa.FisGonder(Satis(Odeme(OdemeTip.Nakit, 7000)))));
            Assert.DoesNotContain("StartTicket Cevap:2080", log);
            Assert.Matches("^[0-9]{16}$", no);
            // EndsWith checks that this receipt's totals and number are the last text appended.
            Assert.EndsWith("TOPLAM  70.00\nNAKIT  70.00\nFIS NO: " + ulong.Parse(no) + "\n", jurnal);
        }
    }
}
