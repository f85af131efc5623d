// Stand-in for the Fluent NHibernate maps of the LabSakData library, on the tables and columns that
// DMTransferClient's SQL names. DMClient picks them up with AddFromAssemblyOf<Dokument>().
using FluentNHibernate.Mapping;
using LabSakData.Entities;

namespace LabSakData
{
    public class ArkivMap : ClassMap<Arkiv>
    {
        public ArkivMap()
        {
            Table("tbArkivListe");
            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.ArkivNavn);
            Map(x => x.DocumasterSerieId);
        }
    }

    public class ArkivSakMap : ClassMap<ArkivSak>
    {
        public ArkivSakMap()
        {
            Table("tbArkivSaker");
            Id(x => x.ID).Column("Id").GeneratedBy.Identity();
            References(x => x.AlisteId).Column("AListeId");
            Map(x => x.AntallDok);
            Map(x => x.ArkivNøkkel);
            Map(x => x.Avgradering);
            Map(x => x.Gradering);
            Map(x => x.Hjemmel);
            Map(x => x.KryssRef);
            Map(x => x.Saksansvarlig);
            Map(x => x.SaksAnsvId);
            Map(x => x.Saksdato);
            Map(x => x.Saksnummer);
            Map(x => x.SaksTittel);
            Map(x => x.SecondaryKey);
            Map(x => x.SisteDok);
            Map(x => x.Status);
            Map(x => x.TilleggsInfo);
            Map(x => x.Utvalg);
            Map(x => x.DocumasterId);
            Map(x => x.LastChangeDate);
        }
    }

    public class DokumentMap : ClassMap<Dokument>
    {
        public DokumentMap()
        {
            Table("tbDokumenter");
            Id(x => x.ID).Column("Id").GeneratedBy.Identity();
            Map(x => x.AListeId);
            Map(x => x.SakNr);
            Map(x => x.Avgradering);
            Map(x => x.A_Adresse);
            Map(x => x.A_Email);
            Map(x => x.A_Navn);
            Map(x => x.A_Postnummer);
            Map(x => x.A_Telefon);
            Map(x => x.Beskrivelse);
            Map(x => x.Dato);
            Map(x => x.DokLøpeNr);
            Map(x => x.DokType);
            Map(x => x.DokumentNr);
            Map(x => x.DType);
            Map(x => x.Gradering);
            Map(x => x.Hjemmel);
            Map(x => x.JournalDato);
            Map(x => x.JournalEnhet);
            Map(x => x.LøpeÅr);
            Map(x => x.Navn);
            Map(x => x.NøkkelOrd1);
            Map(x => x.NøkkelOrd2);
            Map(x => x.Ref);
            Map(x => x.SaksBehandler);
            Map(x => x.Status);
            Map(x => x.Template_ID);
            Map(x => x.TilleggsInfo);
            Map(x => x.UtvSaknr);
            Map(x => x.YoursRef);
            // Recipients are saved and deleted with their document; AvsMot.Dokument owns the key.
            HasMany(x => x.Mottakere).KeyColumn("DokId").Inverse().Cascade.AllDeleteOrphan();
        }
    }

    public class AvsMotMap : ClassMap<AvsMot>
    {
        public AvsMotMap()
        {
            Table("tbAvsMot");
            Id(x => x.Id).GeneratedBy.Identity();
            References(x => x.Dokument).Column("DokId");
            Map(x => x.Epost);
            Map(x => x.KopiMottaker);
            Map(x => x.MainReceiver);
            Map(x => x.Mobil);
            Map(x => x.Navn);
            Map(x => x.Postadresse);
            Map(x => x.Postnr);
            Map(x => x.Poststed);
            Map(x => x.Telefon);
        }
    }

    public class DocumasterSettingsMap : ClassMap<DocumasterSettings>
    {
        public DocumasterSettingsMap()
        {
            Table("DocumasterSettings");
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Activate);
            Map(x => x.Url);
            Map(x => x.Username);
            Map(x => x.Password);
        }
    }

    public class DocumasterQueMap : ClassMap<DocumasterQue>
    {
        public DocumasterQueMap()
        {
            Table("DocumasterQue");
            Id(x => x.DocumasterQueId).GeneratedBy.Assigned();
            Map(x => x.AlisteId);
            Map(x => x.DokId);
            Map(x => x.CreatedByUserId);
            Map(x => x.QueDate);
            Map(x => x.DocumasterSerieId);
            Map(x => x.RowInfo);
        }
    }

    public class Log4NetMap : ClassMap<Log4Net>
    {
        public Log4NetMap()
        {
            Table("Log4Net");
            // The appender inserts rows; they are only read here.
            ReadOnly();
            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.Date).Column("`Date`");
            Map(x => x.Level).Column("`Level`");
            Map(x => x.Message);
            Map(x => x.Exception);
        }
    }
}
