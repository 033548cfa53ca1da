using System;
using System.Globalization;

public class pi_convert
{
 private string _decimal_sep = string.Empty;

    private int _price_decimal_number;
    private string _price_decimal_format = "# ### ##0";

    private readonly object _syncRoot = new object();
    #region Load

    public pi_convert()
    {
        _decimal_sep = string.Empty;
        _price_decimal_number = 0;
        _price_decimal_format = "0";
    }

    
    #endregion

    #region Parse

    private void _pi_convert_init()
    {
        using (TimedLock.Lock(_syncRoot))
        {
            if (_decimal_sep.Length <= 0)
            {
                float val = 0;
                float.TryParse("9.99", out val);
                if (val == 9.99f)
                {
                    _decimal_sep = ".";
                }
                else
                {
                    val = 0;
                    float.TryParse("9,99", out val);
                    if (val == 9.99f)
                    {
                        _decimal_sep = ",";
                    }
                }
            }
        }
    }

    public void reinit_price_decimal_format()
    {
        using (TimedLock.Lock(_syncRoot))
        {
            _price_decimal_number = 0;
            _price_decimal_format = "# ### ##0";
        }
    }

    public string TryParse(string sval, out float fval_out, bool mode_price)
    {
        using (TimedLock.Lock(_syncRoot))
        {
            string sval2 = string.Empty;

            _pi_convert_init();

            if (sval != null)
            {
                sval2 = sval.Replace(".", _decimal_sep).Replace(",", _decimal_sep).Replace(" ", string.Empty);
            }

            if (mode_price == true)
            {

                int positionVirgule = sval2.IndexOf(_decimal_sep);

                if (positionVirgule >= 0)
                {
                    int decimal_length = sval2.Length - positionVirgule - 1;
                    if (decimal_length > _price_decimal_number)
                    {
                        _price_decimal_number = decimal_length;
                        _price_decimal_format = "# ### ##0";
                        if (_price_decimal_number > 0)
                        {
                            _price_decimal_format += ".";
                            for (int iDec = 0; iDec < _price_decimal_number; iDec++)
                            {
                                _price_decimal_format += "0";
                            }
                        }
                    }
                }

            }

            fval_out = 0;

            float.TryParse(sval2, out fval_out);
        }

        return ToString(fval_out, mode_price);
    }

    public string ToString(float fval, bool mode_price, int nb_decimal, bool nb_decimal_is_max)
    {
        using (TimedLock.Lock(_syncRoot))
        {
            string fstr = "0.00";

            _pi_convert_init();

            if (mode_price == true)
            {
                fstr = fval.ToString(_price_decimal_format);
            }
            else
            {
                if (nb_decimal >= 0)
                {
                    string decimal_format = "0";
                    if (nb_decimal > 0)
                    {
                        decimal_format += ".";
                        for (int iDec = 0; iDec < nb_decimal; iDec++)
                        {
                            decimal_format += "0";
                        }
                    }

                    fstr = fval.ToString(decimal_format);

                    if ((nb_decimal > 0) && (nb_decimal_is_max == true))
                    {
                        //supprimer le 0 si necessaire (parametre de fonction)
                        int len = fstr.Length;
                        while (len > 0)
                        {

                            string lastchar = fstr.Substring(len - 1);
                            if (lastchar == "0")
                            {
                                fstr = fstr.Substring(0, len - 1);
                                len--;
                            }
                            else
                            {
                                if (lastchar == _decimal_sep)
                                {
                                    fstr = fstr.Substring(0, len - 1);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    fstr = fval.ToString();
                }
            }

            return fstr;
        }

    }

    public string ToString(float fval, bool mode_price)
    {
        return this.ToString(fval, mode_price, -1, false);
    }

    #region Surcharge

    public string TryParse(string sval, out float fval_out)
    {
        return TryParse(sval, out fval_out, false);
    }
    public string ToString(float fval)
    {
        return ToString(fval, false);
    }
    public string ToString(float fval, int nb_decimal)
    {
        return ToString(fval, false, nb_decimal, false);
    }

    public string ToString(float fval, int nb_decimal, bool nb_decimal_is_max)
    {
        return ToString(fval, false, nb_decimal, nb_decimal_is_max);
    }

    #endregion


    public string TryParse(string sval, out int ival_out)
    {
        string sval2 = string.Empty;

        _pi_convert_init();

        if (sval != null)
        {
            sval2 = sval.Replace(".", _decimal_sep).Replace(",", _decimal_sep).Replace(" ", string.Empty);
        }

        ival_out = 0;

        System.Int32.TryParse(sval2, out ival_out);

        return ToString(ival_out);
    }

    public string ToString(int ival)
    {
        string istr = string.Empty;

        istr = ival.ToString();

        return istr;
    }

    public string TryParse(string sval, out bool bval_out)
    {

        string bval = "n";

        _pi_convert_init();

        if ((sval != null) && (sval.Length > 0))
        {
            bval = sval.Substring(0, 1).ToLower();
        }

        switch (bval)
        {
            case "y":
            case "o":
            case "t":
            case "1":
                bval_out = true;
                break;
            default:
                bval_out = false;
                break;
        }

        return ToString(bval_out);
    }

    public string ToString(bool bval)
    {
        string bstr = string.Empty;

        return bstr;
    }

    public string TryParse(string sval, out DateTime dval_out)
    {
        string dval = string.Empty;

        _pi_convert_init();

        if (sval != null)
        {
            dval = sval;
        }

        dval_out = DateTime.MinValue;

        DateTime.TryParseExact(dval, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dval_out);

        return ToString(dval_out);
    }

    public string ToString(DateTime dval)
    {
        string dstr = "../../....";
        if (dval > DateTime.MinValue)
        {
            dstr = dval.ToString("dd/MM/yyyy HH:mm:ss");
        }

        return dstr;
    }

    public string TryParse(string sval, out string sval_out)
    {
        string sval2 = string.Empty;

        _pi_convert_init();

        if (sval != null)
        {
            sval2 = sval;
        }

        sval_out = sval2;

        return ToString(sval_out);
    }

    public string ToString(string sval)
    {
        string sstr = string.Empty;

        if (sval != null)
        {
            sstr = sval;
        }

        return sstr;
    }

    #endregion
}
