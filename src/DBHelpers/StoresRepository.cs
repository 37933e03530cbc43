using System;
using System.Linq;
using WelleMex.Models;
using SQLite;

namespace WelleMex.DBHelpers;

public class StoresRepository
{
    private string _dbPath;
    SQLiteConnection cnx; //database connection

    void Init() //sets up connection and tables
    {
        if (cnx != null) //check for connection
            return;

        cnx = new SQLiteConnection(_dbPath); //establishes connection to database
    }

    /// <summary>
    /// Loads every row to count them; returns -1 on failure, so it is not taken for an empty table.
    /// </summary>
    internal int GetStoreCount()
    {
        int retVal = -1;

        try
        {
            Init();

            return cnx.Table<Stores>().ToList().Count;
            
        }
        catch (Exception ex)
        {
            ex.ToString();
        }

        return retVal;
    }

    /// <summary>
    /// Not guarded: a non-numeric strStore makes int.Parse throw. Returns null when no store has
    /// that number.
    /// </summary>
    internal Stores GetStoreInfo(string strStore)
    {

        Init();
        var storeNumber = int.Parse(strStore);

        // The store number is compared as an int, so "0042" finds store 42.
        var store = cnx.Find<Stores>(s => s.store.Equals(storeNumber));



        return store;
    }

    public StoresRepository(string dbPath)
    {
        _dbPath = dbPath;
    }
}
