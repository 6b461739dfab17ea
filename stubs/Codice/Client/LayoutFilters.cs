// Stand-in for the maker's Codice.Client.BaseCommands.LayoutFilters: the filters of the views (by
// date, by branch, by user) and the models of the branch and user pick lists. Only the members
// the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public interface IFilter
    {
        string FilterName { get; set; }
    }

    public interface IListFilter<TModel> : IFilter
    {
        bool Contains(TModel model);
    }

    /// <summary>
    /// A row of a pick list: whether it is checked, whether it is the current one (the working
    /// branch, the calling user), the name shown and the full name that the search matches.
    /// </summary>
    public interface IListFilterModel<T> : IComparable<T>
    {
        bool IsSelected { get; set; }
        bool IsCurrent { get; }
        string DisplayName { get; }
        string FullName { get; }

        void UpdateCurrent(T current);
    }

    public enum SinceTimeType { Today, Week, FifteenDays, Month, ThreeMonths, Year, Specific, Custom }

    public static class CalculateSinceTime
    {
        public static DateTime AdjustToStartDate(DateTime date)
        {
            return date.Date;
        }

        public static DateTime AdjustToEndDate(DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// The first day of a period that ends today: today, the last 7 or 15 days, the last
        /// month, 3 months or year.
        /// </summary>
        internal static DateTime GetStartOfPeriod(SinceTimeType period, DateTime today)
        {
            switch (period)
            {
                case SinceTimeType.Week:
                    return today.AddDays(-7);
                case SinceTimeType.FifteenDays:
                    return today.AddDays(-15);
                case SinceTimeType.Month:
                    return today.AddMonths(-1);
                case SinceTimeType.ThreeMonths:
                    return today.AddMonths(-3);
                case SinceTimeType.Year:
                    return today.AddYears(-1);
                default:
                    return today;
            }
        }
    }

    /// <summary>
    /// Objects from a start date on, up to an end date when that is enabled. A period (Today to
    /// Year) starts where the period that ends today starts, whatever start date it was given;
    /// Specific and Custom keep the dates given.
    /// </summary>
    public class DateFilter : IFilter
    {
        public SinceTimeType SinceTimeType { get; }
        public bool EndDateEnabled { get; }
        public DateTime EndDate { get; }
        public string FilterName { get; set; }

        public DateTime StartDate
        {
            get
            {
                return IsPeriod(SinceTimeType) ?
                    CalculateSinceTime.GetStartOfPeriod(SinceTimeType, DateTime.Today) : mStartDate;
            }
        }

        public DateFilter(
            SinceTimeType sinceTimeType, DateTime startDate, bool endDateEnabled, DateTime endDate, string filterName)
        {
            SinceTimeType = sinceTimeType;
            mStartDate = startDate;
            EndDateEnabled = endDateEnabled;
            EndDate = endDate;
            FilterName = filterName;
        }

        /// <summary>
        /// "Since <start>" or "<start> - <end>", with " (2)", " (3)"... added while the name is
        /// taken.
        /// </summary>
        public static string GenerateFilterName(
            DateTime startDate, DateTime endDate, bool endDateEnabled, List<string> takenNames)
        {
            string name = endDateEnabled ?
                startDate.ToShortDateString() + " - " + endDate.ToShortDateString() :
                "Since " + startDate.ToShortDateString();

            string result = name;
            for (int i = 2; takenNames.Contains(result); i++)
                result = name + " (" + i + ")";

            return result;
        }

        public static bool AreEqual(DateFilter filter, DateFilter other)
        {
            return filter == null ? other == null : filter.Equals(other);
        }

        /// <summary>
        /// Same name and same range: the same period, or the same dates.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DateFilter other
                && other.SinceTimeType == SinceTimeType
                && other.StartDate == StartDate
                && other.EndDateEnabled == EndDateEnabled
                && (!EndDateEnabled || other.EndDate == EndDate)
                && (other.FilterName ?? string.Empty) == (FilterName ?? string.Empty);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(SinceTimeType, StartDate, EndDateEnabled);
        }

        static bool IsPeriod(SinceTimeType type)
        {
            return type != SinceTimeType.Specific && type != SinceTimeType.Custom;
        }

        readonly DateTime mStartDate;
    }

    /// <summary>
    /// A filter by a list of chosen objects, kept by id with their full names: it holds the
    /// models whose id is in the list. Two are equal with the same name and the same ids, in any
    /// order.
    /// </summary>
    public abstract class ListFilter<TId, TModel> : IListFilter<TModel>
    {
        public List<TId> Ids { get; }
        public List<string> FullNames { get; }
        public string FilterName { get; set; }

        protected ListFilter(List<TId> ids, List<string> fullNames, string filterName)
        {
            Ids = ids;
            FullNames = fullNames;
            FilterName = filterName;
        }

        public bool Contains(TModel model)
        {
            return Ids.Contains(GetId(model));
        }

        public override bool Equals(object obj)
        {
            return obj is ListFilter<TId, TModel> other
                && other.GetType() == GetType()
                && (other.FilterName ?? string.Empty) == (FilterName ?? string.Empty)
                && other.Ids.Count == Ids.Count
                && !other.Ids.Except(Ids).Any();
        }

        public override int GetHashCode()
        {
            return Ids.Count;
        }

        protected abstract TId GetId(TModel model);
    }

    public class BranchFilter : ListFilter<Guid, BranchFilterModel>
    {
        public BranchFilter(List<Guid> ids, List<string> fullNames, string filterName)
            : base(ids, fullNames, filterName) { }

        protected override Guid GetId(BranchFilterModel model)
        {
            return model.Guid;
        }
    }

    public class UserFilter : ListFilter<SEID, UserFilterModel>
    {
        public UserFilter(List<SEID> ids, List<string> fullNames, string filterName)
            : base(ids, fullNames, filterName) { }

        protected override SEID GetId(UserFilterModel model)
        {
            return model.ResolvedUser.User;
        }
    }

    /// <summary>
    /// A branch of the pick list: shown by its last name part ("fix" for "/main/fix"), searched
    /// by its full name; current when it is the working branch.
    /// </summary>
    public class BranchFilterModel : IListFilterModel<BranchFilterModel>
    {
        public long BranchId { get; }
        public Guid Guid { get; }
        public string FullName { get; }
        public string DisplayName { get { return FullName.Substring(FullName.LastIndexOf('/') + 1); } }
        public bool IsSelected { get; set; } = true;
        public bool IsCurrent { get; private set; }

        public BranchFilterModel(BranchInfo branch)
        {
            BranchId = branch.Id;
            Guid = branch.GUID;
            FullName = branch.Name;
        }

        public void UpdateCurrent(BranchFilterModel current)
        {
            IsCurrent = current != null && current.Guid == Guid;
        }

        public int CompareTo(BranchFilterModel other)
        {
            return string.Compare(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ResolvedUser
    {
        public SEID User { get; }
        public string Name { get; }

        public ResolvedUser(SEID user, string name)
        {
            User = user;
            Name = name;
        }
    }

    /// <summary>
    /// A user or group of the pick list, by its name; current when it is the calling user.
    /// </summary>
    public class UserFilterModel : IListFilterModel<UserFilterModel>
    {
        public ResolvedUser ResolvedUser { get; }
        public string FullName { get { return ResolvedUser.Name; } }
        public string DisplayName { get { return ResolvedUser.Name; } }
        public bool IsSelected { get; set; } = true;
        public bool IsCurrent { get; private set; }

        public UserFilterModel(ResolvedUser resolvedUser)
        {
            ResolvedUser = resolvedUser;
        }

        public void UpdateCurrent(UserFilterModel current)
        {
            IsCurrent = current != null && current.ResolvedUser.User.Equals(ResolvedUser.User);
        }

        public int CompareTo(UserFilterModel other)
        {
            return string.Compare(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
