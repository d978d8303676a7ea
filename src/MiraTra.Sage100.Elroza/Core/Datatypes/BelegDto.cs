/*
 * Holds the data of one document as plain settable properties: header values such as dates,
 * numbers and amounts, a billing address block A1, a delivery address block A2, a list of
 * positions and a collection of user-defined fields. No logic runs apart from the constructor. The
 * constructor fills the two collections so a fresh object can be filled field by field.
 */
namespace MiraTra.Sage100.Elroza.Core.Datatypes
{
    using System;
    using System.Collections.Generic;
    using Sagede.OfficeLine.Engine;

    public class BelegDto
    {
        public string A0Konto { get; set; }

        public string Belegart { get; set; }

        public DateTime Belegdatum { get; set; }

        public int Belegjahr { get; set; }

        public int Belegnummer { get; set; }

        public decimal Bruttobetrag { get; set; }

        public int Handle { get; set; }

        public string Kennzeichen { get; set; }

        public decimal Nettobetrag { get; set; }

        public string Referenznummer { get; set; }

        /// <summary>
        /// The setter is public, so a caller can replace the list or set it to null; only
        /// construction guarantees a non-null list.
        /// </summary>
        public List<BelegPositionDto> Positionen { get; set; }

        public int AnsprechpartnerHandle { get; set; }

        // A1: Rechnungsadresse
        public int A1AdressNummer { get; set; }
        public string A1Anrede { get; set; }
        public int A1AnsprechpartnerHandle { get; set; }
        public string A1Name1 { get; set; }
        public string A1Ort { get; set; }
        public string A1Postleitzahl { get; set; }
        public string A1Strasse { get; set; }
        public string A1Land { get; set; }
        public string A1Name2 { get; set; }
        public string A1Zusatz { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue, not null;
        /// Belegdatum behaves the same.
        /// </summary>
        public DateTime Liefertermin { get; set; }

        public string ZKDBezeichnung { get; set; }

        public string Projektnummer { get; set; }

        public string Referenzzeichen { get; set; }

        //A2: Lieferadresse
        public string A2Zusatz { get; set; }
        public string A2Strasse { get; set; }
        public string A2Postleitzahl { get; set; }
        public string A2Ort { get; set; }
        public string A2Name2 { get; set; }
        public string A2Name1 { get; set; }
        public string A2Land { get; set; }
        public string A2Anrede { get; set; }
        public int A2AnsprechpartnerHandle { get; set; }
        public string A2Konto { get; set; }

        /// <summary>
        /// Like the other int handles here, an unset value reads as 0.
        /// </summary>
        public int ReferenzBelegHandle { get; set; }
        public UserDefinedFieldCollection UserProperties { get; set; }

        public string Lieferbedingung { get; set; }

        /// <summary>
        /// Starts with an empty position list and an empty field collection, so items can be added
        /// right after construction without null checks.
        /// </summary>
        public BelegDto()
        {
            Positionen = new List<BelegPositionDto>();
            UserProperties = new UserDefinedFieldCollection();
        }
    }
}
