/*
 * Two data holders for a document position: its article, quantity, prices, discount, cost fields
 * and user fields, and a list of storage entries that each pair a place id with a quantity. The
 * position's constructor creates both collections empty.
 */
namespace MiraTra.Sage100.Elroza.Core.Datatypes
{
    using System;
    using System.Collections.Generic;
    using Sagede.OfficeLine.Engine;
    using Sagede.OfficeLine.Wawi.Tools;

    public class BelegPositionDto
    {
        public string Artikelnummer { get; set; }

        /// <summary>
        /// Unlike the int handles, this handle is kept as a string.
        /// </summary>
        public string AuspraegungsHandle { get; set; }

        public decimal Einzelpreis { get; set; }

        public decimal Gesamtpreis { get; set; }

        public int Handle { get; set; }

        public decimal Menge { get; set; }

        public decimal Rabatt { get; set; }

        public string Bezeichnung { get; set; }

        public string Mengeneinheit { get; set; }

        public DateTime Liefertermin { get; set; }

        public string Memo { get; set; }

        public string Kostenstelle { get; set; }

        public string Kostentraeger { get; set; }

        public int RahmenvertragID { get; set; }

        /// <summary>
        /// The initializer makes a position count as an article line unless the type is set
        /// otherwise.
        /// </summary>
        public Positionstyp Positionstyp { get; set; } = Positionstyp.Artikel;

        public UserDefinedFieldCollection UserProperties { get; set; }
        public List<BelegPositionLagerDto> Lager { get; set; }

        public BelegPositionDto()
        {
            UserProperties = new UserDefinedFieldCollection();
            Lager = new List<BelegPositionLagerDto>();
        }
    }

    /// <summary>
    /// Has no constructor, so both values start at 0 until set.
    /// </summary>
    public class BelegPositionLagerDto
    {
        public int PlatzId { get; set; }
        public decimal Menge { get; set; }
    }
}
