/*
 * Account number made of a Synt value and five integer positions, parsed from and formatted back
 * to a dash-separated string.
 */
using System;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class AccountModel
    {
        public AccountModel()
        {

        }

        public AccountModel(string account)
        {
            // Needs at least six dash-separated integer parts; RemoveEmptyEntries skips doubled
            // dashes. Fewer parts throw IndexOutOfRangeException, and non-numeric parts make
            // int.Parse throw FormatException. A trimmed form such as "201-5" has only two parts,
            // so it cannot be parsed back here.
            var positions = account.Split(new char[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
            Synt = int.Parse(positions[0]);
            Pos1 = int.Parse(positions[1]);
            Pos2 = int.Parse(positions[2]);
            Pos3 = int.Parse(positions[3]);
            Pos4 = int.Parse(positions[4]);
            Pos5 = int.Parse(positions[5]);
        }

        public int Synt { get; set; }
        public int Pos1 { get; set; }
        public int Pos2 { get; set; }
        public int Pos3 { get; set; }
        public int Pos4 { get; set; }
        public int Pos5 { get; set; }

        public string FullAccount => ToString();

        public override string ToString()
        {
            // Trailing zero positions are dropped, e.g. 201-5-0-0-0-0 gives "201-5".
            return System.Text.RegularExpressions.Regex.Replace($"{Synt}-{Pos1}-{Pos2}-{Pos3}-{Pos4}-{Pos5}", "(-0)+$", "");
        }
    }
}
