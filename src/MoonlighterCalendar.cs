/*
 * Singleton calendar of twelve 28-day months, each four 7-day weeks. The instance stores the
 * zero-based year, month and day-in-month plus total days elapsed; Init sets them from a day count
 * and AddDay advances them. The static Get methods split any day count the same way without
 * touching the instance.
 */
using System;
using UnityEngine;

public class MoonlighterCalendar : ScriptableObject
{
    public static MoonlighterCalendar Instance
    {
        get
        {
            // Prefers any loaded calendar asset; otherwise a new in-memory instance is created,
            // starting at day 0 until Init runs.
            if (!_instance)
            {
                MoonlighterCalendar[] find = Resources.FindObjectsOfTypeAll<MoonlighterCalendar>();
                if (find != null && find.Length > 0)
                {
                    _instance = find[0];
                }
            }
            // No instance found :oo
            if (!_instance)
            {
                _instance = CreateInstance<MoonlighterCalendar>();
            }
            return _instance;
        }
    }

    static private string[] _namesPerMonth = new string[] {"GUI/CALENDAR_JANUARY", "GUI/CALENDAR_FEBRUARY", "GUI/CALENDAR_MARCH", "GUI/CALENDAR_APRIL",
        "GUI/CALENDAR_MAY", "GUI/CALENDAR_JUNE", "GUI/CALENDAR_JULY", "GUI/CALENDAR_AUGUST",
        "GUI/CALENDAR_SEPTEMBER", "GUI/CALENDAR_OCTOBER", "GUI/CALENDAR_NOVEMBER", "GUI/CALENDAR_DECEMBER"};

    static private string[] _shortNamesPerMonth = new string[] {"CALENDAR_JANUARY_SHORT", "CALENDAR_FEBRUARY_SHORT", "CALENDAR_MARCH_SHORT", "CALENDAR_APRIL_SHORT",
        "CALENDAR_MAY_SHORT", "CALENDAR_JUNE_SHORT", "CALENDAR_JULY_SHORT", "CALENDAR_AUGUST_SHORT",
        "CALENDAR_SEPTEMBER_SHORT", "CALENDAR_OCTOBER_SHORT", "CALENDAR_NOVEMBER_SHORT", "CALENDAR_DECEMBER_SHORT"};

    /// <summary>
    /// _daysPerYear must equal the sum of these, 12 × 28 = 336, for years and months to split
    /// consistently.
    /// </summary>
    static private int[] _daysPerMonth = new int[] { 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28, 28 };

    static private int _daysPerYear = 336;

    private static MoonlighterCalendar _instance;

    private int _day;
    private int _month;
    private int _year;
    private int _totalDays;

    public static int DayOfTheWeek 
    {
        get
        {
            // _day counts from the start of the month, so weeks and weekdays restart each month:
            // weeks 0..3, weekday 6 is Sunday.
            return Instance._day % DaysPerWeek;
        }
    }

    public static int Week
    {
        get
        {
            return Instance._day / DaysPerWeek;
        }
    }

    public static int Day
    {
        get
        {
            return Instance._day;
        }
    }

    public static int Month 
    {
        get
        {
            return Instance._month; 
        }
    }

    public static int Year
    {
        get
        {
            return Instance._year;
        }
    }

    public static int TotalDays
    {
        get
        {
            return Instance._totalDays;
        }
    }

    public static string[] MonthNames
    {
        get
        {
            // Returns the shared array itself, so writing into it changes the names for every
            // caller.
            return _namesPerMonth;
        }
    }
    
    public static string[] ShortMonthNames
    {
        get
        {
            return _shortNamesPerMonth;
        }
    }

    public static bool IsSunday
    {
        get
        {
            return DayOfTheWeek == DaysPerWeek - 1;
        }
    }

    public static int DaysPerWeek
    {
        get
        {
            return 7;
        }
    }

    public static int DaysPerMonth(int month)
    {
        // month is zero-based; values outside 0..11 throw IndexOutOfRangeException.
        return _daysPerMonth[month];
    }


    public void Init(int daysPassed)
    {
        _day = _month = _year = 0;
        _totalDays = daysPassed;
        // Example: 400 days gives year 1 with 64 left, then two 28-day months leave 8, so month 2,
        // day 8. A negative count skips both loops and leaves a negative day.
        while (daysPassed >= _daysPerYear)
        {
            daysPassed -= _daysPerYear;
            ++_year;
        }
        int m = 0;
        while (daysPassed >= _daysPerMonth[m])
        {
            daysPassed -= _daysPerMonth[m];
            ++m;
        }
        _month = m;
        _day = daysPassed;
    }

    public static void AddDay()
    {
        MoonlighterCalendar instance = Instance;
        ++instance._totalDays;
        ++instance._day;
        // Day 27 of month 11 advances to day 0, month 0 of the next year.
        if (instance._day >= _daysPerMonth[instance._month])
        {
            instance._day = 0;
            ++instance._month;
            if(instance._month >= _daysPerMonth.Length)
            {
                ++instance._year;
                instance._month = 0;
            }
        }
    }

    public static int GetYear(int daysPassed)
    {
        int y = 0;
        while (daysPassed >= _daysPerYear)
        {
            daysPassed -= _daysPerYear;
            ++y;
        }
        return y;
    }

    public static int GetMonth(int daysPassed)
    {
        while (daysPassed >= _daysPerYear)
        {
            daysPassed -= _daysPerYear;
        }
        int m = 0;
        while (daysPassed >= _daysPerMonth[m])
        {
            daysPassed -= _daysPerMonth[m];
            ++m;
        }
        return m;
    }

    public static int GetDay(int daysPassed)
    {
        while (daysPassed >= _daysPerYear)
        {
            daysPassed -= _daysPerYear;
        }
        int m = 0;
        while (daysPassed >= _daysPerMonth[m])
        {
            daysPassed -= _daysPerMonth[m];
            ++m;
        }
        return daysPassed;
    }

    /// <summary>
    /// Unlike Week, this counts weeks since day 0, not within the month: 400 days gives 57.
    /// </summary>
    public static int GetWeek(int daysPassed)
    {
        return daysPassed / DaysPerWeek;
    }

    /// <summary>
    /// Inverse of Init without the day: month 2 of year 1 starts at 336 + 56 = 392 days.
    /// </summary>
    public static int GetDays(int month, int year)
    {
        int d = 0;
        d += _daysPerYear * year;
        for (int i = 0; i < month; ++i)
        {
            d += _daysPerMonth[i];
        }
        return d;
    }

    public static String GetMonthShortName(int month)
    {
        return _shortNamesPerMonth[month] ;
    }
}
