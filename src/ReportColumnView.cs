/*
 * Holds the settings of a column chart report view (title, size, x-axis column, items per page,
 * chart type and series) and moves them into and out of a Package. Write puts the six scalar
 * values inside one segment after the base view data, and the series collection after that
 * segment. Read consumes them in the same order, so the two methods must change together.
 */
using System.Web;
using System.Web.Security;
using System.Data.SqlClient;
using System.Data.Sql;

namespace BPM.Client
{
	public class ReportColumnView: ReportView
	{
		private string _xAxisColumnName;
		public string XAxisColumnName
		{
			get {return _xAxisColumnName;}
			set {_xAxisColumnName=value;}
		}

		/// <summary>
		/// The series collection is created on first access, so Read can load into it with no
		/// separate null check.
		/// </summary>
		private ReportSeriesCollection _series;
		public ReportSeriesCollection Series
		{
			get 
			{
				if(_series == null)
					_series = new ReportSeriesCollection();
				return _series;
			}
			set {_series=value;}
		}

		private int _reportWidth;
		public int ReportWidth
		{
			get {return _reportWidth;}
			set {_reportWidth=value;}
		}

		private string _chartType;
		public string ChartType
		{
			get {return _chartType;}
			set {_chartType=value;}
		}

		private int _pageItems;
		public int PageItems
		{
			get {return _pageItems;}
			set {_pageItems=value;}
		}

		private int _reportHeight;
		public int ReportHeight
		{
			get {return _reportHeight;}
			set {_reportHeight=value;}
		}
		
		private string _reportTitle;
		public string ReportTitle
		{
			get {return _reportTitle;}
			set {_reportTitle=value;}
		}
        /// <summary>
        /// 从包中读入内容
        /// </summary>
        public override void Read(Package pkg)
        {
            base.Read(pkg);
            Segment seg = (Segment)(pkg.ReadSegment());

            // The order mirrors Write: title, width, height, x-axis column, page items, chart
            // type. Swapping two reads of the same type, such as width and height, would silently
            // assign each value to the wrong field.
            seg.Read(ref _reportTitle);
            seg.Read(ref _reportWidth);
            seg.Read(ref _reportHeight);
            seg.Read(ref _xAxisColumnName);
            seg.Read(ref _pageItems);
            seg.Read(ref _chartType);
            // The series lies outside the segment, so it is read from the package.
            pkg.Read(Series);
        }
        
        /// <summary>
        /// 把内容写入到包中
        /// </summary>
        public override void Write(Package pkg)
        {
            base.Write(pkg);
            pkg.BeginSegment();

            pkg.Write(_reportTitle);
            pkg.Write(_reportWidth);
            pkg.Write(_reportHeight);
            pkg.Write(_xAxisColumnName);
            pkg.Write(_pageItems);
            pkg.Write(_chartType);
            pkg.EndSegment();
            pkg.Write(Series);
        }
	}
}
