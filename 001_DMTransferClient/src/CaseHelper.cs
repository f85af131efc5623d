/*
 * Reads LabSak archive cases for transfer to Documaster and sends a case's documents there.
 * FetchCases merges an NHibernate query of cases not yet transferred with a raw SQL query of cases
 * whose class code is itself a parent code, and marks every case not in the second set as having a
 * valid class code. CloseCase sets a case's documents to status J with direct SQL, queues each one
 * through QueHandler, and closes the case file for finished cases that are not yet in Documaster.
 * An archive list id of 0 means all lists that have a Documaster series.
 */
using DMTransferClient.DTO;
using LabSakData;
using LabSakData.Entities;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DTO=DMTransferClient.DTO;

namespace DMTransferClient
{
    public class CaseHelper
    {
        private ISessionFactory _sf;
        private DocumasterIntegration.QueHandler _qh;
        private SqlConnection _labsakConnection;
        /// <summary>
        /// Supplies LabSakConnectionString for the statements run through DBUtils instead of
        /// through an NHibernate session.
        /// </summary>
        private Settings _LabSakSettings;
        public CaseHelper(ISessionFactory sf, DocumasterIntegration.QueHandler qh, SqlConnection con, Settings labsakSettings)
        {
            _sf = sf;
            _qh = qh;
            _labsakConnection = con;
            _LabSakSettings = labsakSettings;
        }
        /// <summary>
        /// For example, a case with ArkivNøkkel "10" is found in the dictionary when any
        /// tbArkivkoder row has Far "10", so ValidClassCode is not set to true for it. Cases whose
        /// code is a leaf get true.
        /// </summary>
        public List<DTO.ArchiveCase> FetchCases(int arkivId)
        {
            List<ArchiveCase> retList = new List<ArchiveCase>();
            Dictionary<int, ArchiveCase> invalidClassList = FetchCasesInvalidClassId(arkivId);
            var aCases = FetchAllCases(arkivId);

            retList.AddRange(aCases);
            foreach (var cs in retList)
            {
                if (!invalidClassList.ContainsKey(cs.Id))
                {
                    cs.ValidClassCode = true;
                }
            }
            return retList;
        }
        private Dictionary<int,ArchiveCase> FetchCasesInvalidClassId(int arkivId)
        {
            Dictionary<int, ArchiveCase> retList = new Dictionary<int, ArchiveCase>();
            IDataReader rdr;
            // ISNULL turns a missing DocumasterSerieId into 0, so lists without a series are
            // excluded. The subquery on tbArkivkoder is not limited to one list, so a code that is
            // a parent in any list counts.
            if(arkivId == 0)
            {
                rdr = DBUtils.GetReaderFromSql(_LabSakSettings.LabSakConnectionString, "SELECT tbArkivSaker.Id,tbArkivSaker.AListeId,tbArkivSaker.ArkivNøkkel from tbArkivSaker " +
                "INNER JOIN tbArkivListe on tbArkivsaker.AlisteId = tbArkivliste.Id " +
                " WHERE ISNULL(tbArkivListe.DocumasterSerieId,0) > 0 AND ArkivNøkkel in (select far from tbArkivkoder) order by alisteId,SaksDato", false, new List<SqlParameter>().ToArray());
            }
            else
            {
                rdr = DBUtils.GetReaderFromSql(_LabSakSettings.LabSakConnectionString, "SELECT tbArkivSaker.Id,tbArkivSaker.AListeId,tbArkivSaker.ArkivNøkkel from tbArkivSaker " +
                "INNER JOIN tbArkivListe on tbArkivsaker.AlisteId = tbArkivliste.Id " +
                " WHERE ISNULL(tbArkivListe.DocumasterSerieId,0) > 0 AND ArkivNøkkel in (select far from tbArkivkoder) AND AListeId=@arkivId order by alisteId,SaksDato", false,
                                                               new SqlParameter("arkivId", arkivId));
            }
            // Columns are read by position, so they must stay in the SELECT order Id, AListeId,
            // ArkivNøkkel for the casts to hold.
            while (rdr.Read())
            {
                ArchiveCase a = new ArchiveCase()
                {
                    Id = (int)rdr[0],
                    AlisteId = (int)rdr[1],
                    ClassCode = (string)rdr[2]
                  
                };
                retList.Add(a.Id, a);
            }
            rdr.Close();
            return retList;
        }

        /// <summary>
        /// Returns cases on lists with a Documaster series that have no DocumasterId yet and at
        /// least one document, newest first and then by title.
        /// </summary>
        private List<ArchiveCase> FetchAllCases(int arkivId)
        {
            List<ArchiveCase> retList = new List<ArchiveCase>();

            using (var session = _sf.OpenSession())
            using (var tx = session.BeginTransaction())
            {
                IOrderedQueryable<ArkivSak> aCases;
                if (arkivId == 0)
                {
                    
                    aCases = from c in session.Query<ArkivSak>()
                                             where c.AlisteId.DocumasterSerieId > 0 && c.DocumasterId == null 
                                             && c.AntallDok > 0
                                             orderby c.Saksdato descending, c.SaksTittel
                                             select c;
                }
                else
                {
                    aCases = from c in session.Query<ArkivSak>()
                                             where c.AlisteId.DocumasterSerieId > 0 && c.DocumasterId == null 
                                             && c.AlisteId.Id == arkivId && c.AntallDok > 0
                                             orderby c.Saksdato descending, c.SaksTittel
                                             select c;
                }
                // The query runs only when it is enumerated, and the loop reads c.AlisteId, so the
                // copying must stay inside the using block while the session is open.
                foreach(var c in aCases)
                {
                    ArchiveCase a = new ArchiveCase();
                    a.Id = c.ID;
                    a.CaseTitle = c.SaksTittel;
                    a.CaseDate = c.Saksdato;
                    a.ClassCode = c.ArkivNøkkel;
                    // When there is no change date, the DTO keeps its own default.
                    if(c.LastChangeDate.HasValue)
                    {
                        a.LastChangeDate = c.LastChangeDate.Value;
                    }
                    a.AlisteId = c.AlisteId.Id;
                    a.CaseStatus = c.Status;
                    a.CaseNr = c.Saksnummer;
                    
                    retList.Add(a);
                }
            }
            return retList;
        }
        /// <summary>
        /// Marks the documents of this case as journaled and sends them to Documaster for storage.
        /// If the case is closed but not yet stored in Documaster, the case file is closed afterwards.
        /// </summary>
        public LabSakResult CloseCase(int AlisteId, int SakId, long SerieId)
        {
            LabSakResult result = new LabSakResult(); //controller sets status message and code

            // A series id of 0 means there is no Documaster destination, so nothing is sent and
            // the result is returned as created.
            if (SerieId == 0)
                return result;
            bool closeCaseOnReady = false;


            try
            {
                using (var session = _sf.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    var o = session.Get<ArkivSak>(SakId);

                    // A case with status "A" and a DocumasterId is already stored and is left
                    // alone. A case with status "A" and no DocumasterId has its documents sent and
                    // its case file closed afterwards.
                    if (o.Status == "A")
                    {
                        if (o.DocumasterId != null)
                        {
                            return result;
                        }
                        else
                            closeCaseOnReady = true;

                    }

                    if (o != null)
                    {
                        // Documents are matched by list id and case number (Saksnummer), not by
                        // the case's database Id.
                        var docQuery = from d in session.Query<Dokument>()
                                    where  d.AListeId == AlisteId && d.SakNr == o.Saksnummer
                                    select d;
                        foreach (var d in docQuery)
                        {
                            // The status update runs through DBUtils with the connection string
                            // rather than through this session, so it is not part of tx.
                            DBUtils.Execute(_LabSakSettings.LabSakConnectionString, "UPDATE tbDokumenter SET Status =@Status WHERE Id = @Id", false,
                                                                new SqlParameter("Status", "J"),
                                                                new SqlParameter("Id", d.ID));
                            _qh.ProcessDocument(new DocumasterIntegration.Document() { AlisteId= d.AListeId, DokId = d.ID, DocumasterSerieId =SerieId});
                        }

                        if (closeCaseOnReady)
                        {
                            // Clearing the session removes the instance loaded above, so Get reads
                            // the case again from the database before it is passed to
                            // CloseCasefile.
                            session.Clear();
                            var c = session.Get<ArkivSak>(SakId);
                            _qh.CloseCasefile(c);
                        }
                        tx.Rollback(); //no need to alter the object graph




                    }

                }
            }
            catch (Exception e)
            {
                // If an exception is thrown, the loop stops at the failing document. The outer and
                // inner messages are joined with no separator: "A" and "B" give "AB".
                result.ResultCode = -1;
                var errmsg = e.Message;
                if (e.InnerException != null)
                    errmsg += e.InnerException.Message;
                result.ResultMessage = errmsg;
                
            }
            return result;

        }


    }
   
}
