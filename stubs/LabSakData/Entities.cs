// Stand-in for the entities of the LabSakData library (the case-management database), with only the
// members that DMTransferClient and its DocumasterIntegration stand-in use. Members are virtual so that
// NHibernate can proxy them; the maps are in Mappings.cs.
using System;
using System.Collections.Generic;

namespace LabSakData.Entities
{
    /// <summary>An archive list (tbArkivListe), linked to an archive series by DocumasterSerieId.</summary>
    public class Arkiv
    {
        public virtual int Id { get; set; }
        public virtual string ArkivNavn { get; set; }
        public virtual long? DocumasterSerieId { get; set; }
    }

    /// <summary>A case (tbArkivSaker). DocumasterId is set once the case file is stored in the archive.</summary>
    public class ArkivSak
    {
        public virtual int ID { get; set; }
        public virtual Arkiv AlisteId { get; set; }
        public virtual int AntallDok { get; set; }
        public virtual string ArkivNøkkel { get; set; }
        public virtual string Avgradering { get; set; }
        public virtual string Gradering { get; set; }
        public virtual string Hjemmel { get; set; }
        public virtual string KryssRef { get; set; }
        public virtual string Saksansvarlig { get; set; }
        public virtual int? SaksAnsvId { get; set; }
        public virtual DateTime Saksdato { get; set; }
        public virtual string Saksnummer { get; set; }
        public virtual string SaksTittel { get; set; }
        public virtual string SecondaryKey { get; set; }
        public virtual DateTime? SisteDok { get; set; }
        public virtual string Status { get; set; }
        public virtual string TilleggsInfo { get; set; }
        public virtual int? Utvalg { get; set; }
        public virtual Guid? DocumasterId { get; set; }
        public virtual DateTime? LastChangeDate { get; set; }
    }

    /// <summary>A document (tbDokumenter); Navn is its file name in the document folder.</summary>
    public class Dokument
    {
        public Dokument()
        {
            Mottakere = new List<AvsMot>();
        }

        public virtual int ID { get; set; }
        public virtual int AListeId { get; set; }
        public virtual string SakNr { get; set; }
        public virtual string Avgradering { get; set; }
        public virtual string A_Adresse { get; set; }
        public virtual string A_Email { get; set; }
        public virtual string A_Navn { get; set; }
        public virtual string A_Postnummer { get; set; }
        public virtual string A_Telefon { get; set; }
        public virtual string Beskrivelse { get; set; }
        public virtual DateTime? Dato { get; set; }
        public virtual string DokLøpeNr { get; set; }
        public virtual string DokType { get; set; }
        public virtual string DokumentNr { get; set; }
        public virtual string DType { get; set; }
        public virtual string Gradering { get; set; }
        public virtual string Hjemmel { get; set; }
        public virtual DateTime? JournalDato { get; set; }
        public virtual string JournalEnhet { get; set; }
        public virtual string LøpeÅr { get; set; }
        public virtual string Navn { get; set; }
        public virtual string NøkkelOrd1 { get; set; }
        public virtual string NøkkelOrd2 { get; set; }
        public virtual string Ref { get; set; }
        public virtual string SaksBehandler { get; set; }
        public virtual string Status { get; set; }
        public virtual int? Template_ID { get; set; }
        public virtual string TilleggsInfo { get; set; }
        public virtual string UtvSaknr { get; set; }
        public virtual string YoursRef { get; set; }
        public virtual IList<AvsMot> Mottakere { get; set; }

        /// <summary>Adds a recipient and points it back at this document, which owns the link.</summary>
        public virtual void AddMottaker(AvsMot mottaker)
        {
            mottaker.Dokument = this;
            Mottakere.Add(mottaker);
        }
    }

    /// <summary>A sender or recipient of a document (tbAvsMot).</summary>
    public class AvsMot
    {
        public virtual int Id { get; set; }
        public virtual Dokument Dokument { get; set; }
        public virtual string Epost { get; set; }
        public virtual bool KopiMottaker { get; set; }
        public virtual bool MainReceiver { get; set; }
        public virtual string Mobil { get; set; }
        public virtual string Navn { get; set; }
        public virtual string Postadresse { get; set; }
        public virtual string Postnr { get; set; }
        public virtual string Poststed { get; set; }
        public virtual string Telefon { get; set; }
    }

    /// <summary>The local copy of the archive settings (one row, keyed by the customer id).</summary>
    public class DocumasterSettings
    {
        public virtual Guid Id { get; set; }
        public virtual bool Activate { get; set; }
        public virtual string Url { get; set; }
        public virtual string Username { get; set; }
        public virtual string Password { get; set; }
    }

    /// <summary>A document waiting to be sent to the archive (DocumasterQue).</summary>
    public class DocumasterQue
    {
        public virtual Guid DocumasterQueId { get; set; }
        public virtual int AlisteId { get; set; }
        public virtual int DokId { get; set; }
        public virtual int CreatedByUserId { get; set; }
        public virtual DateTime QueDate { get; set; }
        public virtual long DocumasterSerieId { get; set; }
        public virtual string RowInfo { get; set; }
    }

    /// <summary>A log line written by DMTransferClient's database appender (Log4Net).</summary>
    public class Log4Net
    {
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual string Level { get; set; }
        public virtual string Message { get; set; }
        public virtual string Exception { get; set; }
    }
}
