// Stand-in for the host program's COM account books (MXDokFKForte for the Forte line, MXDokSage50
// for Sage 50): an in-memory chart of accounts for each year, which the caller fills, each account
// with its id and the dictionary of each analytic slot. Accounts are looked up in the chart of the
// year set on FirmaInfo.
using System.Collections.Generic;

namespace MXDokFKForte
{
    public class FirmaInfo
    {
        public int Rok { get; private set; }

        public void SetRok(int rok) => Rok = rok;
    }

    public class BtDatabase
    {
        public FirmaInfo FirmaInfo { get; } = new FirmaInfo();
        public Dictionary<(int Rok, string Konto), (int IdPK, int[] Slowniki)> Accounts { get; } = new Dictionary<(int, string), (int, int[])>();
    }

    public class InfoKonta
    {
        BtDatabase database;
        (int IdPK, int[] Slowniki) account;

        public void Open(BtDatabase database) => this.database = database;

        /// <summary>Reads the account in the year's chart; an unknown one gives id 0 and no slots.</summary>
        public void Info(string konto)
            => account = database.Accounts.TryGetValue((database.FirmaInfo.Rok, konto), out var found) ? found : (0, new int[0]);

        public int IdPK() => account.IdPK;

        public int[] Slownik() => account.Slowniki;
    }
}

namespace MXDokSage50
{
    public interface IFirmaInfo
    {
        void SetRok(int rok);
    }

    public interface IBtDatabase
    {
        object FirmaInfo { get; }
    }

    public class FirmaInfo : IFirmaInfo
    {
        public int Rok { get; private set; }

        public void SetRok(int rok) => Rok = rok;
    }

    public class BtDatabase : IBtDatabase
    {
        public object FirmaInfo { get; } = new FirmaInfo();
        public Dictionary<(int Rok, string Konto), (int IdPK, int[] Slowniki)> Accounts { get; } = new Dictionary<(int, string), (int, int[])>();
    }

    public class InfoKonta
    {
        BtDatabase database;
        (int IdPK, int[] Slowniki) account;

        public void Open(object database) => this.database = (BtDatabase)database;

        /// <summary>Reads the account in the year's chart; an unknown one gives id 0 and no slots.</summary>
        public void Info(string konto)
            => account = database.Accounts.TryGetValue((((FirmaInfo)database.FirmaInfo).Rok, konto), out var found) ? found : (0, new int[0]);

        public int IdPK() => account.IdPK;

        public int[] Slownik() => account.Slowniki;
    }
}
