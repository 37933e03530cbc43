/*
 * Keeps the signed-in user and inspection records in a local SQLite file over one lazily opened
 * connection, which every data method sets up through Init first. Inspection rows, keyed by
 * cleaningID, are written in stages: first an insert or a full update, then separate updates for
 * FOG readings, repairs, deficiencies and notes. Failures are mostly swallowed and turned into an
 * empty list, 0 or -1.
 */
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics.Text;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using WelleMex.Models;

namespace WelleMex.DBHelpers;

public class AppRepository
{
    private string _dbPath;
    SQLiteConnection cnx; //database connection

    /// <summary>
    /// After the first success this returns at once. If opening throws, cnx stays null and the next
    /// call retries; if a CreateTable call fails, the connection is kept and table setup is skipped
    /// from then on.
    /// </summary>
    void Init() //sets up connection and tables
    {
        if (cnx != null) //check for connection
            return;

        cnx = new SQLiteConnection(_dbPath); //establishes connection to database

        cnx.CreateTable<User>(); // create Table if not exists - user credentials
        cnx.CreateTable<Inspection>(); // create Table if not exists - inspection table
    }

    public AppRepository(string dbPath)
    {
        _dbPath = dbPath;
    }


    /// <summary>
    /// Returns an empty list both when no user exists and when the database fails.
    /// </summary>
    public List<User> GetCurrentUser()
    {
        try
        {
            Init();

            return cnx.Table<User>().ToList();
        }
        catch (Exception ex)
        {
            // Failed to connect
        }

        return new List<User>();
    }

    public int UpdateCurrentUser(string username, string pin)
    {
        int retVal = 0;

        try
        {
            Init();
            // Delete and insert share one transaction, so a failed insert rolls back the delete
            // and the old user stays. In that case retVal stays 0; after a successful insert it is
            // 1.
            cnx.RunInTransaction(() =>
            {
                //remove old user first
                cnx.DeleteAll<User>();

                // then create new user
                retVal = cnx.Insert(new Models.User
                {
                    name = username,
                    pin = pin,
                });
            });
        }
        catch (Exception ex)
        {
            // Failed to update
        }

        return retVal;
    }

    /// <summary>
    /// Returns the rows deleted, which is 0 or 1 since cleaningID is the key, or -1 on error.
    /// </summary>
    internal int RemoveInspectionRecord(string cleaningID)
    {
        try
        {
            Init();

            return cnx.Table<Inspection>().Delete(i => i.cleaningID.Equals(cleaningID));

        }
        catch (Exception ex)
        {
            return -1;
        }
    }

    internal void InsertRecord(string cleaningID, string store, string trapNumber, string cleaned, string cleanedReason, Location location, string imageData, string username)
    {
        try
        {
            Init();


            // A null location makes the ?. chain null, giving an empty string. Otherwise the
            // double is formatted in the current culture, so 45.5 may become "45.5" or "45,5".
            string latitude = string.IsNullOrEmpty(location?.Latitude.ToString()) ? "" : location.Latitude.ToString();
            string longitude = string.IsNullOrEmpty(location?.Longitude.ToString()) ? "" : location.Longitude.ToString();

            // Arguments bind to the ? markers by position, so both lists must keep the same order.
            // Unlisted columns stay NULL rather than the model's empty defaults, and a duplicate
            // cleaningID fails the primary key and is swallowed.
            cnx.Execute("Insert into inspection (cleaningID, store, trapnumber, cleaned, cleanedReason, inspected, latitude, longitude, imageData, username) " +
                "values (?,?,?,?,?,?,?,?,?,?)", cleaningID, store, trapNumber, cleaned, cleanedReason, DateTime.Now, latitude, longitude, imageData, username);
        }
        catch (Exception ex)
        {
            // Failed to save
            ex.ToString();
        }
    }

    /// <summary>
    /// If no row has this cleaningID, nothing changes and nothing is reported.
    /// </summary>
    internal void UpdateFOG(string cleaningID, string fog, string water, string fats, string dataEntered, string reason)
    {
        try
        {
            Init();
            cnx.Execute("update inspection set fog = ?, water = ?, fats = ?, dataEntered = ?, notEnteredReason = ?  where cleaningID = ?", fog, water, fats, dataEntered, reason, cleaningID);
        }
        catch (Exception ex)
        {
            //Fail to save
            ex.ToString();
        }

    }

    internal void UpdateRepairs(string cleaningID, string pestsBefore, string pestsAfter, string debrisCleaned, string trapLid, string alarmDoor)
    {
        try
        {
            Init();
            cnx.Execute("update inspection set pestsBefore = ?, pestsAfter = ?, debrisCleaned = ?, trapLid = ?, alarmDoor = ?  where cleaningID = ?", pestsBefore, pestsAfter, debrisCleaned, trapLid, alarmDoor, cleaningID);
        }
        catch (Exception ex)
        {
            //Fail to save
            ex.ToString();
        }
    }

    /// <summary>
    /// The notes value here overwrites any text saved by UpdateNotes.
    /// </summary>
    internal void UpdateDeficiencies(string cleaningID, string baffle, string flowPlate, string gasket, string interceptorBody, string lid, string lidFastener, string outletCap, string drainsFlowing, string other, string notes)
    {
        try
        {
            Init();
            cnx.Execute("update inspection set baffle = ?, flowPlate = ?, gasket = ?, interceptorBody = ?, lid = ?, lidFastener = ?, outletCap = ?, drainsFlowing = ?, otherDeficiency = ?, notes = ? where cleaningID = ?", baffle, flowPlate, gasket, interceptorBody, lid, lidFastener, outletCap, drainsFlowing, other, notes, cleaningID);
        }
        catch (Exception ex)
        {
            //Fail to save
            ex.ToString();
        }
    }

    internal int UpdateNotes(string cleaningID, string notes)
    {
        int retVal = 0;
        // Init is outside the try, so failing to open the database reaches the caller, as it also
        // does in UpdateCleaningIDAndTrap and UpdateNotCleanedReason.
        Init();

        try
        {
            retVal = cnx.Execute("update inspection set notes = ? where cleaningID = ?", notes, cleaningID);
        }
        catch (Exception ex)
        {
            //Fail to save
            ex.ToString();
        }


        return retVal;

    }

    /// <summary>
    /// At most one row comes back, since cleaningID is the key.
    /// </summary>
    internal List<Inspection> GetCurrentInspection(string cleaningID)
    {
        try
        {
            Init();
            return cnx.Table<Inspection>().Where(i => i.cleaningID == cleaningID).ToList();
            
        }
        catch (Exception ex)
        {
            ex.ToString();
        }

        return new List<Inspection>();
    }

    /// <summary>
    /// Changes the row's primary key; an already used newID makes the update fail quietly. The int
    /// trapNumber lands in a text column, so 3 is stored as "3".
    /// </summary>
    internal void UpdateCleaningIDAndTrap(string newID, int trapNumber, string cleaningID)
    {
        Init();
        try
        {
            cnx.Execute("update inspection set cleaningID = ?, trapNumber = ? where cleaningID = ?", newID, trapNumber, cleaningID);
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
    }

    internal void UpdateNotCleanedReason(string reason, string cleaningID)
    {
        Init();
        try
        {
            cnx.Execute("update inspection set cleanedReason = ? where cleaningID = ?", reason, cleaningID);
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
    }

    /// <summary>
    /// Overwrites the fields InsertRecord sets, with a fresh inspected time, and leaves the
    /// later-stage columns alone. SQLite ignores case in names, so trapnumber matches trapNumber.
    /// </summary>
    internal void UpdateRecord(string cleaningID, string store, string trapNumber, string cleaned, string cleanedReason, Location location, string imageData, string username)
    {
        try
        {
            Init();

            string latitude = string.IsNullOrEmpty(location?.Latitude.ToString()) ? "" : location.Latitude.ToString();
            string longitude = string.IsNullOrEmpty(location?.Longitude.ToString()) ? "" : location.Longitude.ToString();

            cnx.Execute("Update inspection set store = ?, trapnumber = ?, cleaned = ?, cleanedReason = ?,  inspected = ?, latitude = ?, longitude = ?, imageData = ?, username = ? where cleaningID = ?",
                store, trapNumber, cleaned, cleanedReason, DateTime.Now, latitude, longitude, imageData, username, cleaningID);
        }
        catch (Exception ex)
        {
            // Failed to save
            ex.ToString();
        }
    }

    internal void RemoveAllInspectionRecords()
    {
        try
        {
            Init();
            cnx.Execute("delete from inspection");
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
    }

 
}
