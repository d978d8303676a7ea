/*
 * Exposes a real-time-data service that only creates documents of capture type VKBeleg; it refuses
 * template, item, list, update, delete and execute requests. Create copies the request container's
 * fields, its Positionen rows and each row's Lager rows into a BelegDto tree, then passes that
 * tree to BelegImpl.Create. The returned object is written back into the same request container,
 * which then becomes the success payload. Each direction is a chain of nested methods for
 * document, position and stock row. User fields go through the base-class helpers with the
 * "KHKVKBelege_" and "KHKVKBelegePositionen_" prefixes.
 */
using System;
using MiraTra.Sage100.Elroza.Core;
using MiraTra.Sage100.Elroza.Core.Datatypes;
using MiraTra.Sage100.Elroza.Core.Exceptions;
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Shared.RealTimeData;
using Sagede.OfficeLine.Wawi.Tools;
using Sagede.Shared.RealTimeData.Common;
using Sagede.Shared.RealTimeData.Common.Utilities;



namespace MiraTra.Sage100.Elroza.RealTimeData.DataServices
{
	/// <summary>
	/// Holds no fields; each request is handled from its arguments and the inherited Mandant.
	/// </summary>
	public class VKBeleg : ElrozaDataService
	{
        /// <summary>
        /// Leaves the raw metadata unchanged.
        /// </summary>
        public override void PrepareMetadata(DataObjectBase rawMetadata)
        {
            return;
        }

        /// <summary>
        /// Read access is refused with a Forbidden status and an empty container.
        /// </summary>
        public override DataActionResult<DataContainer> GetTemplate(DataActionRequest request)
            => DataActionResult.Forbidden(new DataContainer(), "Forbidden");

        public override DataActionResult<DataContainer> GetItem(DataActionRequest request)
            => DataActionResult.Forbidden(new DataContainer(), "Forbidden");

        public override DataActionResult<DataContainerSet> GetList(DataActionRequest request)
            => DataActionResult.Forbidden(new DataContainerSet(), "Forbidden");

        /// <summary>
        /// Changes to existing data are refused the same way.
        /// </summary>
        public override DataActionResult<DataContainer> Update(DataActionRequest<DataContainer> request)
            => DataActionResult.Forbidden(new DataContainer(), "Forbidden");

        public override DataActionResult Delete(DataActionRequest request)
            => DataActionResult.Forbidden(new DataContainer(), "Forbidden");

        /// <summary>
        /// Execute answers with an error response built from an exception whose message is
        /// "Forbidden".
        /// </summary>
        public override DataServiceExecuteResponse Execute(DataServiceExecuteRequest request)
            => DataServiceExecuteResponse.ErrorResponse(new Exception("Forbidden"));

        /// <summary>
        /// The order matters: the request is mapped into a new BelegDto, the document is created,
        /// and only a non-null created object is mapped back. The trace calls log the request, the
        /// mapped object, and the created object before and after the back-mapping.
        /// </summary>
        public override DataActionResult<DataContainer> Create(DataActionRequest<DataContainer> request)
        {
            TraceLog.LogObject("VK-Request", request);
            BelegDto bo = new BelegDto();
            // FillBo reads only fields present in the request, so missing fields keep the BelegDto
            // defaults.
            this.FillBo(this.Mandant, bo, request.Data);
            TraceLog.LogObject("VK-FillBo", bo);
            BelegDto dto;
            var belegImpl = new MiraTra.Sage100.Elroza.BusinessLogic.DataServiceImplementations.BelegImpl();

            try
            {
                // Only BadRequestException is caught here; any other exception from creation
                // reaches the caller unchanged.
                dto = belegImpl.Create(this.Mandant, bo, Sagede.OfficeLine.Wawi.Tools.Erfassungsart.VKBeleg);
            }

            catch (BadRequestException bre)
            {
                return BadRequest(bre);
            }

            // A null result without an exception becomes a thrown exception, not a result status.
            if (dto == null)
                throw new Exception("VK-Beleg konnte nicht erstellt werden. Bitte prüfen Sie die übergebenen Daten.");

            TraceLog.LogObject("VK-Before-FillDto", dto);
            // Writes into request.Data itself, so the success payload is the caller's own
            // container. It gains created values such as Handle and Belegnummer, and its
            // Positionen child is replaced.
            this.FillDto(request.Data, dto);
            TraceLog.LogObject("VK-After-FillDto", dto);
            return DataActionResult.Succeeded(request.Data);
        }

		#region Mapping

		/// <summary>
		/// FillDto and FillBo are thin entry points that route to the VKBeleg mappings below.
		/// </summary>
		private void FillDto(DataContainer dto, BelegDto bo) => this.FillDtoVKBeleg(dto, bo);

		private void FillBo(Mandant mandant, BelegDto bo, DataContainer dto)
		{
			this.FillBoVKBeleg(mandant, bo, dto);
		}

		/// <summary>
		/// Writes every listed document field without checking it. This includes values the input
		/// mapping never reads, such as Handle, Belegnummer, Belegjahr and the net and gross
		/// totals, so the response carries what creation produced. Dates are written as nullable
		/// values.
		/// </summary>
		private void FillDtoVKBeleg(DataContainer dto, BelegDto bo)
		{
			dto.Fill("A0Konto", bo.A0Konto);
			dto.Fill("Belegart", bo.Belegart);
			dto.Fill("Belegdatum", Conversion.ToNullableDateTime(bo.Belegdatum));
			dto.Fill("Belegjahr", bo.Belegjahr);
			dto.Fill("Belegnummer", bo.Belegnummer);
			dto.Fill("Handle", bo.Handle);
			dto.Fill("Kennzeichen", bo.Kennzeichen);
			dto.Fill("Nettobetrag", bo.Nettobetrag);
			dto.Fill("Referenznummer", bo.Referenznummer);
			dto.Fill("Bruttobetrag", bo.Bruttobetrag);
			dto.Fill("AnsprechpartnerHandle", bo.AnsprechpartnerHandle);
			dto.Fill("A1AdressNummer", bo.A1AdressNummer);
			dto.Fill("A1Anrede", bo.A1Anrede);
			dto.Fill("A1AnsprechpartnerHandle", bo.A1AnsprechpartnerHandle);
			dto.Fill("A1Name1", bo.A1Name1);
			dto.Fill("A1Ort", bo.A1Ort);
			dto.Fill("A1Postleitzahl", bo.A1Postleitzahl);
			dto.Fill("A1Strasse", bo.A1Strasse);
			dto.Fill("A1Land", bo.A1Land);
            dto.Fill("A1Name2", bo.A1Name2);
			dto.Fill("A1Zusatz", bo.A1Zusatz);
			dto.Fill("Liefertermin", Conversion.ToNullableDateTime(bo.Liefertermin));
			dto.Fill("ZKDBezeichnung", bo.ZKDBezeichnung);
			dto.Fill("Projektnummer", bo.Projektnummer);
			dto.Fill("Referenzzeichen", bo.Referenzzeichen);
            dto.Fill("A2Zusatz", bo.A2Zusatz);
            dto.Fill("A2Strasse", bo.A2Strasse);
            dto.Fill("A2Postleitzahl", bo.A2Postleitzahl);
            dto.Fill("A2Ort", bo.A2Ort);
            dto.Fill("A2Name2", bo.A2Name2);
            dto.Fill("A2Name1", bo.A2Name1);
            dto.Fill("A2Land", bo.A2Land);
            dto.Fill("A2Anrede", bo.A2Anrede);
            dto.Fill("A2AnsprechpartnerHandle", bo.A2AnsprechpartnerHandle);
            dto.Fill("A2Konto", bo.A2Konto);
            dto.Fill("ReferenzBelegHandle", bo.ReferenzBelegHandle);
            dto.Fill("Lieferbedingung", bo.Lieferbedingung);

            // User-Properties auf DTO mappen (Präfix "KHKVKBelege_")
            this.MapUserFieldsToDto(dto, bo.UserProperties, "KHKVKBelege_");

			// A fresh RowSet replaces any Positionen child in the container; a null position list
			// still yields an empty Positionen child.
			var positionen = new RowSet();
            if (bo.Positionen != null)
            {
                foreach (var p in bo.Positionen)
                {
                    var rowContainer = new Row();
                    this.FillDtoVKBelegPosition(rowContainer, p);
                    positionen.Add(rowContainer);
                }
            }
            dto.SetChild(positionen, "Positionen");
		}

		/// <summary>
		/// Copies each field only when the container has it; absent fields leave the BelegDto
		/// untouched. Text goes through Conversion.ToString, and handles and address numbers go
		/// through ToInt32. Output-only fields such as Handle, Belegnummer or the totals are not
		/// read here.
		/// </summary>
		private void FillBoVKBeleg(Mandant mandant, BelegDto bo, DataContainer dto)
		{
            if (dto.ContainsField("A0Konto"))
            {
                bo.A0Konto = Conversion.ToString(dto["A0Konto"]);
            }
            if (dto.ContainsField("Kennzeichen"))
            {
                bo.Kennzeichen = Conversion.ToString(dto["Kennzeichen"]);
            }
            if (dto.ContainsField("Referenznummer"))
            {
                bo.Referenznummer = Conversion.ToString(dto["Referenznummer"]);
            }
            if (dto.ContainsField("AnsprechpartnerHandle"))
            {
                bo.AnsprechpartnerHandle = Conversion.ToInt32(dto["AnsprechpartnerHandle"]);
            }
            if (dto.ContainsField("A1AdressNummer"))
            {
                bo.A1AdressNummer = Conversion.ToInt32(dto["A1AdressNummer"]);
            }
            if (dto.ContainsField("A1Anrede"))
            {
                bo.A1Anrede = Conversion.ToString(dto["A1Anrede"]);
            }
            if (dto.ContainsField("A1AnsprechpartnerHandle"))
            {
                bo.A1AnsprechpartnerHandle = Conversion.ToInt32(dto["A1AnsprechpartnerHandle"]);
            }
            if (dto.ContainsField("A1Name1"))
            {
                bo.A1Name1 = Conversion.ToString(dto["A1Name1"]);
            }
            if (dto.ContainsField("A1Ort"))
            {
                bo.A1Ort = Conversion.ToString(dto["A1Ort"]);
            }
            if (dto.ContainsField("A1Postleitzahl"))
            {
                bo.A1Postleitzahl = Conversion.ToString(dto["A1Postleitzahl"]);
            }
            if (dto.ContainsField("A1Strasse"))
            {
                bo.A1Strasse = Conversion.ToString(dto["A1Strasse"]);
            }
            if (dto.ContainsField("A1Land"))
            {
                bo.A1Land = Conversion.ToString(dto["A1Land"]);
            }
            if (dto.ContainsField("A1Name2"))
            {
                bo.A1Name2 = Conversion.ToString(dto["A1Name2"]);
            }
            if (dto.ContainsField("A1Zusatz"))
            {
                bo.A1Zusatz = Conversion.ToString(dto["A1Zusatz"]);
            }
            if (dto.ContainsField("Liefertermin"))
            {
                // Liefertermin is read as a non-nullable DateTime.
                bo.Liefertermin = Conversion.ToDateTime(dto["Liefertermin"]);
            }
            if (dto.ContainsField("ZKDBezeichnung"))
            {
                bo.ZKDBezeichnung = Conversion.ToString(dto["ZKDBezeichnung"]);
            }
            if (dto.ContainsField("Projektnummer"))
            {
                bo.Projektnummer = Conversion.ToString(dto["Projektnummer"]);
            }
            if (dto.ContainsField("Referenzzeichen"))
            {
                bo.Referenzzeichen = Conversion.ToString(dto["Referenzzeichen"]);
            }
            if (dto.ContainsField("A2Zusatz"))
            {
                bo.A2Zusatz = Conversion.ToString(dto["A2Zusatz"]);
            }
            if (dto.ContainsField("A2Strasse"))
            {
                bo.A2Strasse = Conversion.ToString(dto["A2Strasse"]);
            }
            if (dto.ContainsField("A2Postleitzahl"))
            {
                bo.A2Postleitzahl = Conversion.ToString(dto["A2Postleitzahl"]);
            }
            if (dto.ContainsField("A2Ort"))
            {
                bo.A2Ort = Conversion.ToString(dto["A2Ort"]);
            }
            if (dto.ContainsField("A2Name2"))
            {
                bo.A2Name2 = Conversion.ToString(dto["A2Name2"]);
            }
            if (dto.ContainsField("A2Name1"))
            {
                bo.A2Name1 = Conversion.ToString(dto["A2Name1"]);
            }
            if (dto.ContainsField("A2Land"))
            {
                bo.A2Land = Conversion.ToString(dto["A2Land"]);
            }
            if (dto.ContainsField("A2Anrede"))
            {
                bo.A2Anrede = Conversion.ToString(dto["A2Anrede"]);
            }
            if (dto.ContainsField("A2AnsprechpartnerHandle"))
            {
                bo.A2AnsprechpartnerHandle = Conversion.ToInt32(dto["A2AnsprechpartnerHandle"]);
            }
            if (dto.ContainsField("A2Konto"))
            {
                bo.A2Konto = Conversion.ToString(dto["A2Konto"]);
            }
            if (dto.ContainsField("ReferenzBelegHandle"))
            {
                bo.ReferenzBelegHandle = Conversion.ToInt32(dto["ReferenzBelegHandle"]);
            }
            if (dto.ContainsField("Lieferbedingung"))
            {
                bo.Lieferbedingung = Conversion.ToString(dto["Lieferbedingung"]);
            }

			// User-Properties aus DTO auf BO mappen (Präfix "KHKVKBelege_")
            this.FillBoUserProperties(mandant, bo, dto);

			// Positionen must be absent or a DataContainerSet, because the cast throws for any
			// other child type. Rows are mapped in order and appended to bo.Positionen.
			var positionen = (DataContainerSet)dto.GetChild("Positionen");
            if (positionen != null)
            {
                foreach (DataContainer positionRow in positionen)
                {
                    var positionBo = new BelegPositionDto();
                    this.FillBoVKBelegPosition(mandant, positionBo, positionRow);
                    bo.Positionen.Add(positionBo);
                }
            }
		}

		/// <summary>
		/// Mirrors the document output for one position. It writes all listed fields, including
		/// Gesamtpreis and Handle, which the input side never reads, then the user fields, then a
		/// Lager child.
		/// </summary>
		private void FillDtoVKBelegPosition(DataContainer dto, BelegPositionDto bo)
		{
            dto.Fill("Artikelnummer", bo.Artikelnummer);
			dto.Fill("AuspraegungsHandle", bo.AuspraegungsHandle);
			dto.Fill("Einzelpreis", bo.Einzelpreis);
			dto.Fill("Gesamtpreis", bo.Gesamtpreis);
			dto.Fill("Handle", bo.Handle);
			dto.Fill("Menge", bo.Menge);
			dto.Fill("Rabatt", bo.Rabatt);            
			dto.Fill("Bezeichnung", bo.Bezeichnung);
			dto.Fill("Mengeneinheit", bo.Mengeneinheit);
			dto.Fill("Liefertermin", Conversion.ToNullableDateTime(bo.Liefertermin));
			dto.Fill("Memo", bo.Memo);

			// User-Properties auf DTO mappen (Präfix "KHKVKBelegePositionen_")
			this.MapUserFieldsToDto(dto, bo.UserProperties, "KHKVKBelegePositionen_");

            // As with Positionen, the Lager child is always set, and it is empty when bo.Lager is
            // null.
            var lager = new RowSet();
            if (bo.Lager != null)
            {
                foreach (var l in bo.Lager)
                {
                    var rowContainer = new Row();
                    FillDtoVKBelegPositionLager(rowContainer, l);
                    lager.Add(rowContainer);
                }
            }

			dto.SetChild(lager, "Lager");
		}

		/// <summary>
		/// Reads only the position fields present in the row. Positionstyp, Kostenstelle,
		/// Kostentraeger and RahmenvertragID are accepted as input but not written back by
		/// FillDtoVKBelegPosition.
		/// </summary>
		private void FillBoVKBelegPosition(Mandant mandant, BelegPositionDto bo, DataContainer dto)
		{
            if (dto.ContainsField("Artikelnummer"))
            {
                bo.Artikelnummer = Conversion.ToString(dto["Artikelnummer"]);
            }
			if (dto.ContainsField("AuspraegungsHandle"))
            {
                bo.AuspraegungsHandle = Conversion.ToString(dto["AuspraegungsHandle"]);
            }
			if (dto.ContainsField("Einzelpreis"))
            {
                // Prices, quantity and discount are converted to decimal.
                bo.Einzelpreis = Conversion.ToDecimal(dto["Einzelpreis"]);
            }
			if (dto.ContainsField("Menge"))
            {
                bo.Menge = Conversion.ToDecimal(dto["Menge"]);
            }
			if (dto.ContainsField("Rabatt"))
            {
                bo.Rabatt = Conversion.ToDecimal(dto["Rabatt"]);
            }
			if (dto.ContainsField("Bezeichnung"))
            {
                bo.Bezeichnung = Conversion.ToString(dto["Bezeichnung"]);
            }
			if (dto.ContainsField("Mengeneinheit"))
            {
                bo.Mengeneinheit = Conversion.ToString(dto["Mengeneinheit"]);
            }
			if (dto.ContainsField("Liefertermin"))
            {
                bo.Liefertermin = Conversion.ToDateTime(dto["Liefertermin"]);
            }
			if (dto.ContainsField("Memo"))
            {
                bo.Memo = Conversion.ToString(dto["Memo"]);
            }
			if (dto.ContainsField("Positionstyp"))
            {
                // Enum.Parse accepts a member name, matched case-sensitively, or a numeric string.
                // An unknown name throws ArgumentException during mapping, before BelegImpl runs
                // and outside the BadRequest handling in Create.
                bo.Positionstyp = (Positionstyp)Enum.Parse(typeof(Positionstyp), Conversion.ToString(dto["Positionstyp"]));
            }
			if (dto.ContainsField("Kostenstelle"))
            {
                bo.Kostenstelle = Conversion.ToString(dto["Kostenstelle"]);
            }
			if (dto.ContainsField("Kostentraeger"))
            {
                bo.Kostentraeger = Conversion.ToString(dto["Kostentraeger"]);
            }
			if (dto.ContainsField("RahmenvertragID"))
            {
                bo.RahmenvertragID = Conversion.ToInt32(dto["RahmenvertragID"]);
            }

			// User-Properties aus DTO auf BO mappen (Präfix "KHKVKBelegePositionen_")
			this.FillBoPosUserProperties(mandant, bo, dto);

			// Lager must be absent or a DataContainerSet; each row becomes a BelegPositionLagerDto
			// appended to bo.Lager.
			var lager = (DataContainerSet)dto.GetChild("Lager");
            if (lager != null)
            {
                foreach (DataContainer lagerRow in lager)
                {
                    var lagerBo = new BelegPositionLagerDto();
                    FillBoVKBelegPositionLager(lagerBo, lagerRow);
                    bo.Lager.Add(lagerBo);
                }
            }
		}

		/// <summary>
		/// A stock row carries only PlatzId and Menge.
		/// </summary>
		private static void FillDtoVKBelegPositionLager(DataContainer dto, BelegPositionLagerDto bo)
		{
			dto.Fill("PlatzId", bo.PlatzId);
			dto.Fill("Menge", bo.Menge);
		}

		/// <summary>
		/// Fields missing from the row leave the stock object's defaults in place.
		/// </summary>
		private static void FillBoVKBelegPositionLager(BelegPositionLagerDto bo, DataContainer dto)
		{
            if (dto.ContainsField("PlatzId"))
            {
                bo.PlatzId = Conversion.ToInt32(dto["PlatzId"]);
            }
            if (dto.ContainsField("Menge"))
            {
                bo.Menge = Conversion.ToDecimal(dto["Menge"]);
            }
		}
		#endregion
	}
}
