/*
 * Holds the parameters of a request as a list of token/value pairs and converts them to and from
 * an XML envelope that also carries a request type and a password. For sending, buildXML
 * serializes the list, and getAsEncodedString places it after a random prefix and a time ticket,
 * each followed by a marker, and encodes the whole string. For receiving, unpackParams runs
 * decodeParams, which fills Ticket and UncodedParams, then isTicketValid, then takeOverParams,
 * which parses the XML through buildASRP. Most methods report status as integer codes, with 0
 * meaning success, and log the exceptions they catch.
 */
using System;
using System.Xml;
using System.Collections;
using log4net;
using System.Reflection;
using PelteLinMySQL.NET;
using SelvaLix;

namespace SelvaLix.service
{
/// <summary>
/// One request parameter: a Token and its text value, optionally linked to the owning ASRPs so that
/// readFromNode can reject a token already in that list.
/// </summary>
public class ASRP
{
  private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


  private string       sToken         = "";
  public  string       Token          
  {
    get { return sToken; } 
    set { sToken= value; }
  }

  private string       sValueString   = "";
  public  string       ValueString          
  {
    get { return sValueString; } 
    set { sValueString= value; }
  }

  private ASRPs            collection     = null;
  
  public ASRP()
  {
  }

  public ASRP(ASRPs coll)
  {
    this.collection = coll;
  }

  /// <summary>
  /// Reads a Ps element: it needs a non-empty Tk attribute that is not already in the linked
  /// collection, and it takes the element's inner text as the value. Returns 0 on success, 3061 for
  /// each structural problem and 3998 for any other exception; after a 3061 failure Token and
  /// ValueString are unchanged.
  /// </summary>
  public int readFromNode( XmlNode item )
  {
  int               err      = 0;

    try
    {
      if (item != null)
      { XmlAttribute tk    = item.Attributes["Tk"];
        if (tk != null)
        { string     tk_s  = tk.InnerText;
          if (tk_s != "")
          { if (collection != null)
            { if (collection[tk_s]!=null)
              { err = 3061;
                throw new Exception("Token already exists");
              }
            }
            else
            {
            }
          }
          else
          { err = 3061;
            throw new Exception("Empty Token attribute");
          }
          this.Token = tk_s;
        }
        else
        { err = 3061;
          throw new Exception("No Token attribute found");
        }

        this.ValueString = item.InnerText;
      }
      else
      { err = 3061;
        throw new Exception("Empty ASReq-Param Node");
      }
    }
    catch (Exception ex)
    { log.Error( "Error reading data for ASReq-Param", ex);
      // err is set before each deliberate throw, so this fallback applies only to unexpected
      // exceptions.
      if (err == 0) err = 3998;
    }
    return err;
  }

  /// <summary>
  /// Writes Token to the Tk attribute and ValueString as inner text, the reverse of readFromNode;
  /// returns 3999 for a null element and 3998 if writing throws.
  /// </summary>
  public int fillElement( XmlElement item )
  {
  int               err     = 0;
    try
    {
      if ( item != null )
      { item.SetAttribute("Tk", this.Token ); 
        item.InnerText = this.ValueString;
      }
      else
      { log.Error( "Empty XML element to fill!");
        err = 3999;
      }
    } 
    catch (Exception ex)
    { log.Error( "Error filling element for ASReq-Param", ex);
      if (err == 0) err = 3998;
    }
    return err;
  }

  public void logMe()
  {
    log.Debug("Token '"+this.Token+"': '"+this.ValueString+"'");
  }
}

/// <summary>
/// Parameter list together with the request envelope values and the settings used to decode and
/// check incoming data.
/// </summary>
public class ASRPs : ArrayList
  {
  private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

  private string       sRequesttype       = "";
  public  string       Requesttype          
  {
    get { return sRequesttype; } 
    set { sRequesttype= value; }
  }

  private string       sRPW   = "";
  public  string       RPW          
  {
    get { return sRPW; } 
    set { sRPW= value; }
  }

  private string       sProjectname       = "";
  public  string       Projectname   
  {
    get { return sProjectname; } 
    set { sProjectname= value; }
  }

  private int      iControlType = 0;
  public  int      ControlType          
  {
    get { return iControlType; } 
    set { iControlType= value; }
  }

  private         WebProject    theWebProject  = null;

  private string  sTicket  = "";
  private bool    bTicket  = false;
  /// <summary>
  /// Meaningful only while bTicket is true; otherwise it holds the default or the last time that
  /// parsed.
  /// </summary>
  DateTime     dtTicketInUTC;
  public string Ticket          
  {
    get { return sTicket; } 
    // Parses the ISO ticket and reverses the shift that getTicket applies: getTicket adds Year
    // hours and 5 - Year minutes, and this subtracts Year hours and adds Year - 5 minutes. A
    // ticket made at 10:00 UTC in year Y is sent as 10:00 + Y h + (5 - Y) min and comes back as
    // 10:00. Each side uses its own clock's year. bTicket records whether parsing worked.
    set { sTicket = value;
          if (!string.IsNullOrEmpty(sTicket))
          { try
            {   DateTime dt = SWUtil.parseISO( sTicket ).ToUniversalTime();
                dt = dt.AddHours( -DateTime.Now.Year );
                dt = dt.AddMinutes( DateTime.Now.Year - 5 );
                dtTicketInUTC = dt;
                bTicket = true;
            }
            catch (Exception ex)
            { log.Error("Ticket can not be interpreted correctly", ex);
              bTicket = false;
            }
          } 
          else
          { log.Error("Ticket is empty");
            bTicket = false;
          }
        }
  }

  public DateTime TicketTSinUTC
  {
    get { return dtTicketInUTC; }
  }

  private string  sUncodedParams  = "";
  public string UncodedParams          
  {
    get { return sUncodedParams; } 
    set { sUncodedParams = value; }
  }

  /// <summary>
  /// Returns an empty string, and logs an error, when the ASRPs was built without a WebProject.
  /// </summary>
  public string ProjectPassword          
  {
    get { string  pw = "";
          if (theWebProject != null)
          { pw = theWebProject.ProjectPassword;
          }
          else
          { log.Error( "No Project found and therefore no Project Password found!");
            pw = "";
          }
          return pw;
        }
  }


  public ASRPs()
  {
  }
  
  /// <summary>
  /// ctype selects the decoding in decodeParams, and proj supplies the password and the ticket
  /// window. The parameterless constructor leaves ControlType at 0, which unpackParams rejects.
  /// </summary>
  public ASRPs(int ctype, WebProject proj)
  { this.iControlType = ctype;
    this.theWebProject = proj;
  }

  /// <summary>
  /// Hides ArrayList's object indexer so that callers get ASRP; the as cast yields null for items
  /// of another type.
  /// </summary>
  public new ASRP this[int index]
  {
    get { return base[index] as ASRP; }
    set { base[index] = value; }
  }

  /// <summary>
  /// Returns the first parameter with the token, or null. The setter replaces every matching entry,
  /// not only the first, and adds nothing when there is no match.
  /// </summary>
  public ASRP this[string token]
  {
    get  
    { ASRP resp;
      for (int i=0; i<this.Count; i++)
      { resp =  this[i];
        if (resp.Token == token)
        { return resp;
        }
      }
      return null;
    }
    set
    { for (int i=0; i<this.Count; i++)
      { if (this[i].Token == token)
        { this[i] = value;
        }
      }
    }
  }


  /// <summary>
  /// Parses the shape that buildXML writes: an ASRPs root, a Pars child with non-empty rtype and
  /// rpw attributes, and Ps children read by ASRP.readFromNode. Requesttype and RPW are assigned as
  /// they are read, and parameters are appended to what the list already holds, so a failure
  /// partway leaves earlier values in place. Returns 0, 3061 for structural errors, or 3998
  /// otherwise.
  /// </summary>
  public int buildASRP( string xmlstring )
  {
  int               err     = 0;

    try
    {
    XmlDocument       doc     = new XmlDocument();

      try
      { doc.LoadXml( xmlstring );
      }
      catch(Exception ex)
      { log.Error("No valid Request Parameters.", ex);
        err = 3061;
        // Rethrows after setting 3061, so the outer catch logs again but keeps 3061 instead of
        // 3998.
        throw;
      }
    
      XmlElement       root    = doc.DocumentElement;
      if (root != null)
      { if (root.Name == "ASRPs")
        {}
        else
        { err = 3061;
          throw new Exception("Invalid Request Parameter Structure");
        }
      }
      else
      { err = 3061;
        throw new Exception("Strange Request Parameter Structure");
      }

    XmlNode           pars    = root.SelectSingleNode("Pars");
      
      if (pars != null)
      { XmlAttribute    rt      = pars.Attributes["rtype"];
        if (rt != null)
        { this.Requesttype = rt.InnerText;
          if (this.Requesttype == "")
          { err = 3061;
            throw new Exception("Empty requesttype set in ASReq");
          }

          XmlAttribute    rpw     = pars.Attributes["rpw"];
          if (rpw != null)
          { this.RPW = rpw.InnerText;
            if (String.IsNullOrEmpty(this.RPW))
            { err = 3061;
              throw new Exception("Empty rpw set in ASReq");
            }
          }
          else
          { err = 3061;
            throw new Exception("No rpw set in ASReq");
          }

        // Only children named Ps are read, and other nodes are passed over. A Ps that fails, for
        // example because its token is a duplicate, is logged and dropped without failing the
        // call, so a result with no parameters still returns 0.
        XmlNode occ       = pars.FirstChild;
          if (occ != null)
          { while(occ != null)
            { if (occ.Name == "Ps")
              { ASRP        theRP   = new ASRP( this );
                if (theRP.readFromNode(occ) == 0)
                { this.Add( theRP );
                }
                else
                { log.Warn("A Parameter in ASReq can not be read");
                }
              }
              occ = occ.NextSibling;
            }
          }
          else
          { log.Warn("No Parameters in ASReq");
          }
        }
        else
        { err = 3061;
          throw new Exception("No requesttype set in ASReq");
        }
      }
      else
      { err = 3061;
        throw new Exception("Missing Parameters in ASReq");
      }
    }
    catch (Exception ex)
    { log.Error( "Error reading ASReq Parameters", ex);
      if (err == 0) err = 3998;
    }
    return err;
  }

  public void logMe()
  {
    log.Debug("ASReq Parameters:");
    log.Debug("Requesttype="+this.Requesttype);
    for (int i =0; i<this.Count; i++)
    { this[i].logMe();
    }
    log.Debug("-----------------------");
  }

  /// <summary>
  /// Decodes a received parameter string in three steps and stops at the first failure:
  /// decodeParams, the ticket window check, then buildASRP through takeOverParams. Returns 3062
  /// when ControlType is 0, 3063 without a WebProject, 3064 for an invalid ticket, and otherwise
  /// the code of the step that failed.
  /// </summary>
  public int unpackParams( string codedParams )
  { int       err = 0;
    if ( this.ControlType != 0 )
    { if (this.theWebProject != null)
      { int     lerr;
        lerr = this.decodeParams( this.ControlType, this.theWebProject.ProjectPassword, codedParams );
        if (lerr == 0)
        { if (this.isTicketValid())
          { int err2 =this.takeOverParams();
            if (err2 == 0)
            { log.Debug("Successfully unpacked Params");
              log.Debug("****** ASReq Params ******");
              this.logMe();
              log.Debug("******************************");
            }
            else
            { log.Error("Taking over params failed with error "+err2);
              err = err2;
            }
          }
          else
          { log.Error("Invalid ticket!");
            err = 3064;
          }
        }
        else
        { log.Error("Decoding params failed with error "+lerr);
          err = lerr;
        }
      }
      else
      { log.Error("Web project dows not exist!");
        err = 3063;
      }
    }
    else
    { log.Error("Unknown or unset ControlType "+this.ControlType);
      err = 3062;
    }
    return err;
  }
  //     -----------------------------------------------------------------------------
  //     decodeParams
  //     -----------------------------------------------------------------------------
  private int decodeParams( int ctrlType, string projectPw, string theCodedParams )
  { int     err = 3999;
    try
    { switch( ctrlType )
      { case 101:
        { string        my_pw3;

          my_pw3 = LPUtils.getMacPw3( projectPw );
          if (! string.IsNullOrEmpty( my_pw3 ))
          { string        my_str;
            my_str = LPUtils.decodeStringForMac( theCodedParams, my_pw3 );
            if (! string.IsNullOrEmpty( my_str ))
            { string        my_str2;
              my_str2 = SWUtil.getStrFrom(my_str, "##*#+", String.Empty );
              if (! string.IsNullOrEmpty( my_str2 ))
              { this.Ticket = SWUtil.getStrUpTo(my_str2, "#++#*#", String.Empty );
                this.UncodedParams = SWUtil.getStrFrom(my_str2, "#++#*#", String.Empty );
                err = 0;
              }
              else
              { log.Error("Param seem to be invalid. Expecting MAC-type...");
                err = 3066;
              }
            }
            else
            { log.Error("Decoding params failed Please check ProjectPassword in config!");
              err = 3065;
            }
          }
          else
          { log.Error("Can not get my Security info");
            err = 3065;
          }
        } break;


        case 715:
        { string        my_pw4;

          my_pw4 = LPUtils.getWinPw4( projectPw );
          if ( !string.IsNullOrEmpty( my_pw4 ))
          { string        my_str;
            my_str = LPUtils.decodeStringForWin( theCodedParams, my_pw4 );
            if ( !string.IsNullOrEmpty( my_str ))
            { string        my_str2;
              my_str2 = SWUtil.getStrFrom( my_str, "##+*##*", String.Empty );
              if ( ! string.IsNullOrEmpty( my_str2 ))
              { this.Ticket = SWUtil.getStrUpTo(my_str2, "###**++##", String.Empty );
                this.UncodedParams = SWUtil.getStrFrom(my_str2, "###**++##", String.Empty );
                err = 0;
              }
              else
              { log.Error("Param seem to be invalid. Expecting WIN-type...");
                err = 3066;
              }
            }
            else
            { log.Error("Decoding params failed Please check ProjectPassword in config!");
              err = 3065;
            }
          }
          else
          { log.Error("Can not get my Security info");
            err = 3065;
          }
        } break;

        case 49:
        {
        } break;

        default:
        { throw new Exception("Unknown control type "+ctrlType);
        } 
      }
    }
    catch (Exception ex)
    { log.Error("Error decoding params for controltype "+ctrlType+".", ex);
      err = 3998;
    }
    return err;
  }

  /// <summary>
  /// Accepts the ticket only if it is non-empty, parsed and within TicketValidMinutes of the
  /// current UTC time in either direction. With TicketValidMinutes 10, a diff of 12 or -12 fails
  /// and a diff of -3 passes. Each failure is logged and returns false.
  /// </summary>
  private bool isTicketValid()
  { bool    ret = false;
    try
    { 
      if (! string.IsNullOrEmpty(this.Ticket))
      { if (this.bTicket )
        { int         diff;
          diff = SWUtil.diffInMinutes( this.TicketTSinUTC, DateTime.Now.ToUniversalTime());
          if (this.theWebProject != null)
          { if ((Math.Abs(diff) <= this.theWebProject.TicketValidMinutes))
            { ret = true;
            }
            else
            { log.Error("Ticket mismatch("+diff+") at "+DateTime.Now.ToLongTimeString());
              ret = false;
            }
          }
          else
          { log.Error("No Web project to check Ticket Validity");
            ret = false;
          }
        }
        else
        { log.Error("Unparsable Ticket to check!");
          ret = false;
        }
      }
      else
      { log.Error("No Ticket to check!");
        ret = false;
      }
    } 
    catch (Exception ex)
    { log.Error("Checking Ticket Validity failed", ex);
      ret = false;
    }
    return ret;
  }

  /// <summary>
  /// Returns 3067 when UncodedParams is empty or an exception escapes; otherwise it returns
  /// buildASRP's code.
  /// </summary>
  private int takeOverParams()
  { int       err = 3998;
    try
    { if (!string.IsNullOrEmpty( this.UncodedParams ))
      { err = buildASRP( this.UncodedParams );
      }
      else
      { log.Error("No params to take over");
        err = 3067;
      }
    } 
    catch (Exception ex)
    { log.Error("Taking over params failed", ex);
      err = 3067;
    }
    return err;
  }

  /// <summary>
  /// Writes an ASRPs root with one Pars element carrying rtype and rpw and one Ps child per
  /// parameter, the shape buildASRP reads. The codes from fillElement are ignored, and any
  /// exception gives an empty string.
  /// </summary>
  public  string buildXML()
  { string            ret            = "";

    try 
    { XmlDocument     doc            = new XmlDocument();

      // XML-Kopf erzeugen
      XmlDeclaration    decl    = doc.CreateXmlDeclaration("1.0",null,null);
                        decl.Encoding   = "UTF-8";
                        decl.Standalone = "yes";

      doc.AppendChild( decl );

      // Root
      XmlElement        root    = doc.CreateElement("ASRPs");

      doc.AppendChild( root );

      XmlElement        cek     = doc.CreateElement("Pars");
      cek.SetAttribute("rtype",   this.Requesttype );
      cek.SetAttribute("rpw",     this.RPW );
      root.AppendChild( cek );

        for (int ii =0; ii<this.Count; ii++)
        { XmlElement        cei     = doc.CreateElement("Ps");
          this[ii].fillElement( cei );
          cek.AppendChild( cei );
        }
      ret = doc.OuterXml;
    }
    catch (Exception ex) 
    { log.Error("Error building ASReq Result", ex);
      ret = "";
    }
    return ret;
  }

  /// <summary>
  /// Returns an empty string for a missing token, so to callers a missing token looks the same as
  /// an empty value; only the missing case logs a warning.
  /// </summary>
  public string getParam( string theToken )
  { ASRP      theRP =  this[theToken];
    if ( theRP != null )
    { return theRP.ValueString;
    }
    else
    { log.Warn("Req param "+theToken+" not found.");
      return "";
    }
  }

  /// <summary>
  /// Updates the first parameter with this token, or appends a new one linked to this list, so
  /// tokens stay unique as long as only this method adds them.
  /// </summary>
  public void setParam( string theToken, string theValue )
  { ASRP      theRP = this[theToken];
    if ( theRP == null )
    { theRP = new ASRP( this );
      theRP.Token = theToken;
      this.Add( theRP );
    }
    theRP.ValueString = theValue;
  }
  
  /// <summary>
  /// Takes the local time, shifts it by Year hours and 5 - Year minutes, converts it to UTC and
  /// formats it in ISO style; the Ticket setter reverses the shift.
  /// </summary>
  private string  getTicket()
  { DateTime      useTime = System.DateTime.Now;
    useTime = useTime.AddHours( System.DateTime.Now.Year );
    useTime= useTime.AddMinutes( 5 - System.DateTime.Now.Year );
    return string.Format("{0:yyyy-MM-ddTHH:mm:sszzz}", useTime.ToUniversalTime() );
  }

  /// <summary>
  /// Joins random text, a marker, the ticket, a second marker and the buildXML output, the layout
  /// that decodeParams splits for control type 715. It encodes the result with
  /// LPUtils.codeStringForWin using the given key and returns an empty string if encoding throws.
  /// </summary>
  public  string getAsEncodedString( string myPw4 )
  { string    ret = "";

    string    toEncode;
    toEncode = string.Format("{0}{1}{2}{3}{4}", 
                                           LPUtils.getRandomString(8,14),
                                           "##+*##*",
                                           this.getTicket(),
                                           "###**++##",
                                           this.buildXML()
                                          );
    try
    { ret = LPUtils.codeStringForWin( toEncode, myPw4 );
    } 
    catch (Exception ex)
    { log.Error("Encrypting parameters failed", ex);
    }
    return ret;                                           
  }
}
}
