SELECT iClientId AS iId, sFullName AS sValue FROM Clients WHERE iItemId = @iItemId AND sFullName LIKE '%@sFindWord%' ORDER BY sFullName
~-- ClientList_Like part 1: clients whose name holds one typed word (frmInvoice On_KeyPress, List_Small.xsl)
SELECT iClientId AS iId, sFullName AS sValue, sTel1 FROM Clients WHERE iItemId = @iItemId AND sFullName LIKE '%@sName%' ORDER BY sFullName LIMIT 20
~-- ClientList_Like part 2: clients whose name holds both typed words
SELECT iClientId AS iId, sFullName AS sValue, sTel1 FROM Clients WHERE iItemId = @iItemId AND sFullName LIKE '%@sName1%' AND sFullName LIKE '%@sName2%' ORDER BY sFullName LIMIT 20
~-- ClientList_Like part 3: not used by frmExpenses
SELECT 0
~-- ClientList_Like part 4: not used by frmExpenses
SELECT 0
~-- ClientList_Like part 5: not used by frmExpenses
SELECT 0
~-- ClientList_Like part 6: not used by frmExpenses
SELECT 0
~-- ClientList_Like part 7: not used by frmExpenses
SELECT 0
~-- ClientList_Like part 8: rooms to pick (frmExpenses btFindiRoomId); key item^subitem^room, as the room list's barcodes
SELECT iItemId || '^' || iSubItemId || '^0' AS iId, sName AS sValue
FROM SubItems
WHERE iQty > 0 AND case when bHide is null then 0 else bHide end = 0
    AND (@bHeadOffice = 1 OR iItemId = @iItemId) AND sName LIKE '%@sFindWord%'
UNION ALL
SELECT SI.iItemId || '^' || SI.iSubItemId || '^' || RN.iRoomId AS iId, SI.sName || ' - ' || RN.sRoomName AS sValue
FROM SubItems AS SI INNER JOIN tblSIRoomsNames RN ON SI.iSubItemId = RN.iSubItemId
WHERE case when SI.bHide is null then 0 else SI.bHide end = 0
    AND (@bHeadOffice = 1 OR SI.iItemId = @iItemId) AND SI.sName || ' - ' || RN.sRoomName LIKE '%@sFindWord%'
