/*
 * Fills a PurchaseResult from up to three optional sections, "tank", "crew" and "ids". Each is
 * parsed only when GetValueByKey finds its key and the value is non-null; a section that is absent
 * leaves its field untouched.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class PurchaseResultConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(PaymentManager.PurchaseResult);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new PaymentManager.PurchaseResult();
        // _tank is one scratch slot shared by all three lookups, so each block reads its own key's
        // value into it before using it.
        Object _tank;
        if( GetValueByKey( values, "tank", out _tank ))
            if (_tank != null)
                obj.tank = (UserUnit)(new UserUnitConverter().ReadJson(null, (Dictionary<string, object>)_tank));


        if (GetValueByKey(values, "crew", out _tank))
            if (_tank != null)
            {
                obj.crew = new List<UserCrew>();
                var crews = ((Object[])_tank) as Object[];
                foreach (var cre in crews)
                    obj.crew.Add((UserCrew)(new UserCrewConverter().ReadJson(null, (Dictionary<string, object>)cre)));
            }

        // Ids are copied only when the value is an Int32[]; any other array type leaves ids unset.
        if (GetValueByKey(values, "ids", out _tank))
            if (_tank != null && _tank is Int32[])
            {
                obj.ids = new List<int>();
                foreach (var cid in (Int32[])_tank)
                    obj.ids.Add(cid);
            }
        return obj;
    }

}
