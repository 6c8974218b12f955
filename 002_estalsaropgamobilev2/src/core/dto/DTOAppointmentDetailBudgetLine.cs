/*
 * Plain data for one budget line; Quantity, Amount and Total are independent decimals, and no code
 * computes one from another.
 */
using System;

namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOAppointmentDetailBudgetLine
    {
        public String RefBudget { set; get; }

        public String Code { set; get; }

        public String Description { set; get; }

        public Decimal Quantity { set; get; }

        public Decimal Amount { set; get; }

        public Decimal Total { set; get; }


    }
}
