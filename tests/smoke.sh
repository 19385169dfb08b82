#!/usr/bin/env bash
# Starts the site as the README does, then fetches each screen: 200 with its content, or for a
# screen that needs sign-in the redirect to the login page; then registers a user through the
# site, fetches the company screens signed in and adds a row to each.
set -uo pipefail
cd "$(dirname "$0")/.."
./run.sh start || exit 1
site=http://127.0.0.1:8080
jar=$(mktemp)
passed=0
failed=0
for i in $(seq 90); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' $site/)" = 200 ] && break
    sleep 2
done

# check PATH EXPECTED [TEXT]: EXPECTED is the start of "status redirect", TEXT must be in the page.
check() {
    local got
    got=$(curl -s -b "$jar" -c "$jar" -o "$jar.page" -w '%{http_code} %{redirect_url}' "$site$1")
    if [[ "$got" == "$2"* ]] && grep -q "${3:-}" "$jar.page"; then
        passed=$((passed + 1))
    else
        echo "FAIL $1: got $got, wanted $2 ${3:-}"
        failed=$((failed + 1))
    fi
}

check / 200 "Garden Service"
check /Home/About 200 "Your application description page."
check /Home/Contact 200 "Your contact page."
check /LearnMore/More 200 "Learn more"
check /Clocking 200 "<h2>Clocking</h2>"
check /Job 200 "<h2>Job</h2>"
check /Account/Login 200 'name="password"'
check /Account/Register 200 'name="password"'
check /JobCosting/PhoneCosting 200 'name="cellno"'
check "/Clock/MyDataIn?address=Main+Rd" 200 "Address: Main Rd"
check /DataClocking/MyDataIn 200 "Good"
for screen in /Company /ClockingMachine /JobCosting /Gantt; do
    check $screen "302 $site/Account/Login"
done

curl -s -b "$jar" -c "$jar" -o /dev/null -d "email=smoke-$(date +%s%N)@example.com&password=secret" $site/Account/Register
check / 200 "Sign out"
check /Company 200 "<h3>Users</h3>"
check /ClockingMachine 200 'name="CellNo"'
check /Resource 200 'name="ResourceName"'
check /Task 200 'name="TaskCost"'
check /JobCosting 200 'name="JobDescription"'
check /Gantt 200 'id="tasks"'
check /Gantt/MyDataIn 200 "Good Job"

# A row is saved only by a post that carries the page's anti-forgery token, as the page posts it.
for row in Company/Insert:CompanyName ClockingMachine/Insert:CellNo Resource/Insert:ResourceName Task/Insert:Name JobCosting/Insert:JobDescription Gantt/AddRecord:Task.Name; do
    screen=${row%%/*} action=${row%:*} field=${row#*:}
    check /$screen 200
    token=$(grep -o 'name="__RequestVerificationToken" type="hidden" value="[^"]*' "$jar.page" | sed 's/.*value="//')
    curl -s -b "$jar" -o /dev/null -d "$field=forged" "$site/$action"
    curl -s -b "$jar" -o /dev/null "$site/$action?$field=forged"
    curl -s -b "$jar" -o /dev/null --data-urlencode "__RequestVerificationToken=$token" -d "$field=posted" "$site/$action"
    check /$screen 200 posted
    if grep -q forged "$jar.page"; then
        echo "FAIL $action saved a row without the token"
        failed=$((failed + 1))
    fi
done

rm -f "$jar" "$jar.page"
echo "smoke: $passed passed, $failed failed"
[ "$failed" = 0 ]
