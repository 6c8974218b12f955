/*
 * Plain budget data: client fields, Subtotal, VAT and Total as independent doubles, and its lines.
 * There are no serialization or table attributes. FormatedDate joins the current culture's short
 * date and short time of Date with a space.
 */
using System;
using System.Collections.Generic;

namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOAppointmentDetailBudget
    {
        public int ID { get; set; }

        public String Name { get; set; }

        public DateTime Date { set; get; }
        public double Subtotal { get; set; }

        public double VAT { get; set; }


        public double Total { get; set; }
        public String ClientName { get; set; }


        public String DocumentIdentity { get; set; }

        public String ClientAddressComplete { set; get; }

        public List<DTOAppointmentDetailBudgetLine> listDTOBudgetLines { set; get; }

        public String FormatedDate
        {
            get
            {
                return Date.ToShortDateString() + " " + Date.ToShortTimeString();
            }
        }
    }
}
