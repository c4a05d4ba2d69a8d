/*
 * Base for flow nodes: holds name, description, centre point, bounds, text colour and font, a
 * sprite description, routing rules and events, and packs them into a Package. Write emits one
 * segment of scalar fields followed by Rules and Events, and Read consumes them in the same order;
 * subclasses call these first and add their own data after. The Sprite getter builds a default
 * JSON description from position and font when no sprite string is stored.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BPM.Client
{
    /// <summary>
    /// 流程节点的基类
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ProcessNode : FlowElement
    {
        /// <summary>
        /// 构造
        /// </summary>
        public ProcessNode( FlowElementType eleType )
            : base( eleType )
        { }
        /// <summary>
        /// Null until set or read; the Sprite getter substitutes generated JSON while it is empty.
        /// </summary>
        private string _sprite;
        private RuleCollection _rules;
        private EventCollection _events;
        /// <summary>
        /// 流程图元的描述字符串
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Sprite
        {
            get
            {
                // The generated box is 32 by 32 around the centre, e.g. centre (100, 60) gives x
                // 84 and y 44. The font size is rounded up and at least 12, so the default 8.25
                // point font gives 12; fontStyle is empty unless the font is italic.
                if( string.IsNullOrEmpty( _sprite ) )
                {
                    Newtonsoft.Json.Linq.JObject sp = new Newtonsoft.Json.Linq.JObject();
                    sp["x"] = _x - 16;
                    sp["y"] = _y - 16;
                    sp["width"] = 32;
                    sp["height"] = 32;
                    Newtonsoft.Json.Linq.JObject textSp = new Newtonsoft.Json.Linq.JObject();
                    sp["sprites"] = new Newtonsoft.Json.Linq.JObject();
                    sp["sprites"]["text"] = textSp;
                    textSp["fillStyle"] = System.Drawing.ColorTranslator.ToHtml( _foreColor );
                    textSp["fontFamily"] = _font.FontFamily.Name;
                    textSp["fontSize"] = Math.Max( Math.Ceiling( _font.SizeInPoints ), 12 );
                    textSp["fontWeight"] = _font.Bold ? "bold" : "normal";
                    textSp["fontStyle"] = _font.Italic ? "italic" : "";
                    // The generated string is returned but not stored, so _sprite stays empty and
                    // Write packs the raw field, not this JSON.
                    return sp.ToString();
                }
                else
                {
                    return _sprite;
                }
            }
            set
            {
                _sprite = value;
            }
        }
        /// <summary>
        /// 路由规则
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public RuleCollection Rules
        {
            get
            {
                if( this._rules == null )
                    this._rules = new RuleCollection();
                return this._rules;
            }
            set
            {
                this._rules = value;
            }
        }
        /// <summary>
        /// 事件
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EventCollection Events
        {
            get
            {
                if( this._events == null )
                    this._events = new EventCollection();
                return this._events;
            }
            set
            {
                this._events = value;
            }
        }
        private string _relatiedSprite;
        /// <summary>
        /// 关联图元
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string RelatiedSprite
        {
            get
            {
                return _relatiedSprite;
            }
            set
            {
                _relatiedSprite = value;
            }
        }

        #region 图形属性

        private string _name = string.Empty;
        private string _desc = string.Empty;
        /// <summary>
        /// _x and _y are the centre point and _cx and _cy the bounds; CenterPoint, BoundSize and X,
        /// Y, CX, CY all read and write these same fields.
        /// </summary>
        private int _x = 0;// 中心点
        private int _y = 0;// 中心点
        private int _cx = 0;// 边界大小
        private int _cy = 0;// 边界大小
        private Color _foreColor = Color.Black;// 字体前景色
        /// <summary>
        /// The default font is Tahoma at 8.25 points; the Sprite getter reads it and Write packs
        /// it.
        /// </summary>
        private Font _font = new Font( "Tahoma", 8.25f, GraphicsUnit.Point );

        /// <summary>
        /// 节点名称
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// 节点描述
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Description
        {
            get
            {
                return _desc;
            }
            set
            {
                _desc = value;
            }
        }
        /// <summary>
        /// 中心点
        /// </summary>
        public Point CenterPoint
        {
            get
            {
                // Returns a new Point each time, so changing the returned value does not move the
                // node; assign CenterPoint or X and Y instead.
                return new Point( _x, _y );
            }
            set
            {
                _x = value.X;
                _y = value.Y;
            }
        }
        /// <summary>
        /// 边界大小
        /// </summary>
        public Size BoundSize
        {
            get
            {
                return new Size( _cx, _cy );
            }
            set
            {
                _cx = value.Width;
                _cy = value.Height;
            }
        }
        /// <summary>
        /// 中心点X
        /// </summary>
        public int X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }
        /// <summary>
        /// 中心点Y
        /// </summary>
        public int Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }
        /// <summary>
        /// 边界CX
        /// </summary>
        public int CX
        {
            get
            {
                return _cx;
            }
            set
            {
                _cx = value;
            }
        }
        /// <summary>
        /// 边界CY
        /// </summary>
        public int CY
        {
            get
            {
                return _cy;
            }
            set
            {
                _cy = value;
            }
        }
        /// <summary>
        /// 字体前景色
        /// </summary>
        public Color ForeColor
        {
            get
            {
                return _foreColor;
            }
            set
            {
                _foreColor = value;
            }
        }
        /// <summary>
        /// 字体
        /// </summary>
        public Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                _font = value;
            }
        }
        #endregion

        /// <summary>
        /// The segment holds name, description, centre, bounds, colour, font, two true markers read
        /// back as hasRules and hasEvents, then the two sprite strings; Rules and Events follow
        /// outside the segment.
        /// </summary>
        public override void Write( Package pkg )
        {
            pkg.BeginSegment();
            pkg.Write( _name );
            pkg.Write( _desc );
            pkg.Write( _x );
            pkg.Write( _y );
            pkg.Write( _cx );
            pkg.Write( _cy );
            // Color and Font are packed by the Package's own Write overloads and read back by
            // reference at the same positions.
            pkg.Write( _foreColor );
            pkg.Write( _font );
            pkg.Write( true );
            pkg.Write( true );
            pkg.Write( _sprite );
            pkg.Write( _relatiedSprite );
            pkg.EndSegment();
            pkg.Write( Rules );
            pkg.Write( Events );
        }
        /// <summary>
        /// The markers default to false and are set by the segment reads; the sprite strings come
        /// after them, so the field order here must match Write exactly.
        /// </summary>
        public override void Read( Package pkg )
        {
            bool hasRules = false;
            bool hasEvents = false;
            #region 读取版本1
            Segment seg = pkg.ReadSegment();
            seg.Read( ref _name );
            seg.Read( ref _desc );
            seg.Read( ref _x );
            seg.Read( ref _y );
            seg.Read( ref _cx );
            seg.Read( ref _cy );
            seg.Read( ref _foreColor );
            seg.Read( ref _font );
            // hasRules gates reading Rules and hasEvents gates Events. When a flag is false, that
            // collection keeps whatever it held before Read.
            seg.Read( ref hasRules );
            seg.Read( ref hasEvents );
            seg.Read( ref _sprite );
            seg.Read( ref _relatiedSprite );
            #endregion

            if( hasRules )
                pkg.Read( this.Rules );
            if( hasEvents )
                pkg.Read( this.Events );
        }
    }
}
